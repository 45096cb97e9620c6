using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

// The game's own window through user32: its caption, and its place in the z-order. Where user32
// can't be loaded, as on any system but Windows, each call does nothing, the way Pad treats a
// missing XInput DLL.
public static class WinWindow {
    private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);
    [DllImport("user32.dll")]
    private static extern bool EnumWindows(EnumWindowsProc proc, IntPtr lParam);
    [DllImport("user32.dll")]
    private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);
    [DllImport("user32.dll")]
    private static extern bool IsWindowVisible(IntPtr hWnd);
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern bool SetWindowText(IntPtr hWnd, string text);
    [DllImport("user32.dll")]
    private static extern bool SetWindowPos(IntPtr hWnd, IntPtr insertAfter, int x, int y, int cx, int cy, uint flags);

    private static readonly IntPtr HWND_BOTTOM = new IntPtr(1);
    private const uint SWP_NOSIZE = 0x0001, SWP_NOMOVE = 0x0002, SWP_NOACTIVATE = 0x0010;
    private static bool noUser32;

    public static void SetTitle(string title) { WithWindow(h => SetWindowText(h, title)); }

    // To the bottom of the z-order, keeping its place and size and without taking the focus.
    public static void SendBehind() {
        WithWindow(h => SetWindowPos(h, HWND_BOTTOM, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE | SWP_NOACTIVATE));
    }

    private static void WithWindow(Action<IntPtr> act) {
        if (noUser32) return;
        try {
            IntPtr window = FindOwnWindow();
            if (window != IntPtr.Zero) act(window);
        } catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException) {
            noUser32 = true;
        }
    }

    // The game's window is the first visible top-level window that this process owns.
    private static IntPtr FindOwnWindow() {
        uint me = (uint)Process.GetCurrentProcess().Id;
        IntPtr found = IntPtr.Zero;
        EnumWindows((h, l) => {
            GetWindowThreadProcessId(h, out uint owner);
            if (owner != me || !IsWindowVisible(h)) return true;
            found = h;
            return false;
        }, IntPtr.Zero);
        return found;
    }
}
