using System;
using System.Runtime.InteropServices;
using UnityEngine;

// Controller input: XInput first (Xbox controllers), then the generic joystick axes/buttons.
// Fourteen buttons: the four directions, four face buttons, Start/Select, shoulders and triggers.
public enum PadButton {
    Up,
    Down,
    Left,
    Right,
    A,       // face button A / joystick button 0
    B,       // face button B / joystick button 1
    X,       // face button X / joystick button 2
    Y,       // face button Y / joystick button 3
    Start,   // Start / Menu
    Select,  // Select / Back
    L,       // left shoulder
    R,       // right shoulder
    LTrigger,
    RTrigger
}

public static class Pad {
    // --- XInput P/Invoke: try xinput1_4 first, fall back to xinput9_1_0 if that one fails.
    [DllImport("xinput1_4.dll", EntryPoint = "XInputGetState")]
    private static extern uint XInputGetState14(uint user, out XInputState state);
    [DllImport("xinput9_1_0.dll", EntryPoint = "XInputGetState")]
    private static extern uint XInputGetState910(uint user, out XInputState state);

    [StructLayout(LayoutKind.Sequential)]
    private struct XInputGamepad {
        public ushort wButtons;
        public byte bLeftTrigger, bRightTrigger;
        public short sThumbLX, sThumbLY, sThumbRX, sThumbRY;
    }
    [StructLayout(LayoutKind.Sequential)]
    private struct XInputState {
        public uint dwPacketNumber;
        public XInputGamepad Gamepad;
    }
    private static int xinputLib; // 0 = untried, 1 = xinput1_4 ok, 2 = xinput9_1_0 ok, -1 = neither works here

    /// <summary>
    /// One slot per PadButton value, indexed by (int)button. Adding a button means growing all of
    /// these and SimHeld.
    /// </summary>
    private static readonly bool[] now = new bool[14];
    private static readonly bool[] before = new bool[14];
    private static readonly float[] heldSince = new float[14];
    private static readonly float[] nextRepeat = new float[14];
    private static int lastFrame = -1;
    private static int activeUser = -1; // which of the 4 XInput slots is currently the one in use (or -1)

    private const float StickDead = 0.5f;
    private const float RepeatDelay = 0.4f;
    private const float RepeatRate = 0.12f;

    // Whether a device is connected or the input is simulated.
    public static bool XInputConnected { get; private set; }
    public static bool GenericConnected { get; private set; }
    /// <summary>
    /// Counts as connected while simulated, even with no device attached.
    /// </summary>
    public static bool Connected => XInputConnected || GenericConnected || Simulated;
    public static string DeviceName { get; private set; } = "";

    // Next time the four XInput slots are scanned while none is in use.
    private static float nextPoll;
    // Lets a script drive the buttons directly instead of reading the devices.
    public static bool Simulated;
    /// <summary>
    /// Copied whole into the current state each frame while Simulated is set, so press edges and
    /// repeats behave as with a device.
    /// </summary>
    public static readonly bool[] SimHeld = new bool[14];

    public static void Update() {
        // Every query calls Update, so this guard keeps the state from advancing twice in one
        // frame. Without it, a second query in the same frame would see before equal to now and
        // lose the press edge.
        if (Time.frameCount == lastFrame) return;
        lastFrame = Time.frameCount;
        Array.Copy(now, before, now.Length);
        // The XInput reader ORs into these slots, so they must start false every frame.
        for (int i = 0; i < now.Length; i++) now[i] = false;

        if (Simulated) {
            Array.Copy(SimHeld, now, now.Length);
        } else {
            ReadXInput();
            // The generic joystick is read only when no XInput slot answered this frame, including
            // the frames between scans.
            if (!XInputConnected) ReadGeneric();
        }
        float t = Time.unscaledTime;
        for (int i = 0; i < now.Length; i++) {
            // On a press edge the first repeat is scheduled RepeatDelay ahead. Pressed at t = 2.0,
            // Repeat fires at 2.0, then 2.4, 2.52, 2.64 while held.
            if (now[i] && !before[i]) {
                heldSince[i] = t;
                nextRepeat[i] = t + RepeatDelay;
            }
        }
    }

    private static void ReadXInput() {
        XInputConnected = false;
        if (xinputLib < 0) return;
        // Once an XInput slot is in use, poll just that one; while none is, scan all four
        // every half second.
        bool scanTime = activeUser < 0 && Time.unscaledTime >= nextPoll;
        // With no slot in use and no scan due, this returns with XInputConnected false, so the
        // generic joystick is read this frame.
        if (activeUser < 0 && !scanTime) return;
        if (scanTime) nextPoll = Time.unscaledTime + 0.5f;
        for (uint u = 0; u < 4; u++) {
            if (!scanTime && u != (uint)activeUser) continue;
            XInputState st;
            uint res;
            try {
                // A missing DLL or entry point throws on the call. Whichever library answers
                // without throwing is remembered, and if both throw XInput is never tried again.
                if (xinputLib == 0 || xinputLib == 1) { res = XInputGetState14(u, out st); xinputLib = 1; }
                else res = XInputGetState910(u, out st);
            } catch (Exception) {
                if (xinputLib == 1 || xinputLib == 0) {
                    try { res = XInputGetState910(u, out st); xinputLib = 2; } catch (Exception) { xinputLib = -1; break; }
                } else { xinputLib = -1; break; }
            }
            // A nonzero result means no controller in that slot. Losing the active slot goes back
            // to scanning every half second.
            if (res != 0) {
                if (u == (uint)activeUser) activeUser = -1;
                continue;
            }
            XInputConnected = true;
            // The first slot answering in a scan becomes the active one, but every connected slot
            // scanned this frame still adds its buttons.
            if (activeUser < 0) activeUser = (int)u;
            DeviceName = "Xbox controller";
            XInputGamepad g = st.Gamepad;
            ushort b = g.wButtons;
            // Thumb values are scaled to roughly -1..1, and past half deflection the stick acts as
            // the d-pad. For example, sThumbLY 20000 gives 0.61, which sets Up.
            float lx = g.sThumbLX / 32767f, ly = g.sThumbLY / 32767f;
            now[(int)PadButton.Up]    |= (b & 0x0001) != 0 || ly >  StickDead;
            now[(int)PadButton.Down]  |= (b & 0x0002) != 0 || ly < -StickDead;
            now[(int)PadButton.Left]  |= (b & 0x0004) != 0 || lx < -StickDead;
            now[(int)PadButton.Right] |= (b & 0x0008) != 0 || lx >  StickDead;
            now[(int)PadButton.Start]    |= (b & 0x0010) != 0;        // Start
            now[(int)PadButton.Select]   |= (b & 0x0020) != 0;        // Back
            now[(int)PadButton.L]        |= (b & 0x0100) != 0;        // left bumper
            now[(int)PadButton.R]        |= (b & 0x0200) != 0;        // right bumper
            now[(int)PadButton.A]        |= (b & 0x1000) != 0;        // A face button
            now[(int)PadButton.B]        |= (b & 0x2000) != 0;        // B face button
            now[(int)PadButton.X]        |= (b & 0x4000) != 0;        // X face button
            now[(int)PadButton.Y]        |= (b & 0x8000) != 0;        // Y face button
            // Trigger values run 0..255, and only more than half travel counts as a press.
            now[(int)PadButton.LTrigger] |= g.bLeftTrigger  > 128;
            now[(int)PadButton.RTrigger] |= g.bRightTrigger > 128;
        }
    }

    private static void ReadGeneric() {
        GenericConnected = false;
        string[] names;
        try { names = Input.GetJoystickNames(); } catch (Exception) { return; }
        for (int i = 0; i < names.Length; i++) {
            // Empty entries are skipped, and the first non-empty name is taken as the device.
            if (!string.IsNullOrEmpty(names[i])) { GenericConnected = true; DeviceName = names[i].Trim(); break; }
        }
        if (!GenericConnected) return;
        // PadX/PadY are the stick axes, HatX/HatY the hat switch; either one sets a direction.
        try {
            float stickX = Input.GetAxisRaw("PadX"), stickY = Input.GetAxisRaw("PadY");
            float hatX = Input.GetAxisRaw("HatX"), hatY = Input.GetAxisRaw("HatY");
            now[(int)PadButton.Up]    = (stickY >  StickDead) || (hatY >  StickDead);
            now[(int)PadButton.Down]  = (stickY < -StickDead) || (hatY < -StickDead);
            now[(int)PadButton.Left]  = (stickX < -StickDead) || (hatX < -StickDead);
            now[(int)PadButton.Right] = (stickX >  StickDead) || (hatX >  StickDead);
        } catch (Exception) {} // an axis missing from the input settings leaves the directions unset
        now[(int)PadButton.A]      = Input.GetKey(KeyCode.JoystickButton0);
        now[(int)PadButton.B]      = Input.GetKey(KeyCode.JoystickButton1);
        now[(int)PadButton.X]      = Input.GetKey(KeyCode.JoystickButton2);
        now[(int)PadButton.Y]      = Input.GetKey(KeyCode.JoystickButton3);
        now[(int)PadButton.L]      = Input.GetKey(KeyCode.JoystickButton4);
        now[(int)PadButton.R]      = Input.GetKey(KeyCode.JoystickButton5);
        // Either of two button numbers counts for Select, and likewise for Start.
        now[(int)PadButton.Select] = Input.GetKey(KeyCode.JoystickButton6) || Input.GetKey(KeyCode.JoystickButton8);
        now[(int)PadButton.Start]  = Input.GetKey(KeyCode.JoystickButton7) || Input.GetKey(KeyCode.JoystickButton9);
    }

    /// <summary>
    /// True only on the frame the button goes from released to pressed.
    /// </summary>
    public static bool Down(PadButton b) { Update(); return now[(int)b] && !before[(int)b]; }
    public static bool Held(PadButton b) { Update(); return now[(int)b]; }
    // Press edge, then auto-repeat at RepeatRate after RepeatDelay while held.
    public static bool Repeat(PadButton b) {
        Update();
        int i = (int)b;
        if (!now[i]) return false;
        if (!before[i]) return true; // first edge always counts, even a fleeting tap
        float t = Time.unscaledTime;
        // The next repeat is timed from now rather than from the missed deadline, so a long frame
        // delays later repeats instead of bunching them.
        if (t >= nextRepeat[i]) { nextRepeat[i] = t + RepeatRate; return true; }
        return false;
    }
    // True if any button was newly pressed this frame.
    public static bool AnyActivity() {
        Update();
        // Only press edges count; a button held since an earlier frame does not.
        for (int i = 0; i < now.Length; i++) if (now[i] && !before[i]) return true;
        return false;
    }
}
