// Stand-in for the Unity engine's input: Input as the game's scripts call it, and Devices, the
// keyboard, mouse and joystick that a driver (the tests, or a person's script) works from outside.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public enum KeyCode {
        Backspace, Tab, Return, Escape, Space, G, H, S,
        KeypadEnter, UpArrow, DownArrow, RightArrow, LeftArrow, Home, End, PageUp, PageDown,
        F1, F10, RightShift, LeftShift, RightAlt, LeftAlt,
        JoystickButton0, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4,
        JoystickButton5, JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9
    }

    public static class Input {
        public static bool GetKey(KeyCode key) { return Devices.held.Contains(key); }
        // True only in the first frame the key is held.
        public static bool GetKeyDown(KeyCode key) { return Devices.down.Contains(key); }
        public static float GetAxisRaw(string axisName) {
            return Devices.axes.TryGetValue(axisName, out float v) ? v : 0;
        }
        public static string[] GetJoystickNames() {
            return Devices.joystick == null ? new string[0] : new[] { Devices.joystick };
        }
    }

    public static class Devices {
        // What the driver holds now; each frame takes a copy, so a key held and released between
        // two frames is never seen.
        static readonly HashSet<KeyCode> holding = new HashSet<KeyCode>();
        internal static HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static string joystick;
        static readonly Queue<Event> mouse = new Queue<Event>();
        // The mouse in screen pixels, from the window's top left corner.
        static Vector2 mouseAt;
        static bool mouseHeld;

        public static void Hold(KeyCode key) { holding.Add(key); }
        public static void Release(KeyCode key) { holding.Remove(key); }

        // As in a built player, MouseMove goes only to editor windows: with no button held, a move
        // reaches OnGUI only as the position of the events that follow.
        public static void MouseMove(float x, float y) {
            mouseAt = new Vector2(x, y);
            if (mouseHeld) mouse.Enqueue(new Event(EventType.MouseDrag, mouseAt));
        }
        // A press or release somewhere else moves the mouse there first.
        static void MoveTo(float x, float y) {
            if (x != mouseAt.x || y != mouseAt.y) MouseMove(x, y);
        }
        public static void MouseDown(float x, float y) {
            MoveTo(x, y);
            mouseHeld = true;
            mouse.Enqueue(new Event(EventType.MouseDown, mouseAt));
        }
        public static void MouseUp(float x, float y) {
            MoveTo(x, y);
            mouseHeld = false;
            mouse.Enqueue(new Event(EventType.MouseUp, mouseAt));
        }

        // A joystick that GetJoystickNames lists; its buttons are held as JoystickButton keys.
        public static void AttachJoystick(string name) { joystick = name; }
        public static void SetAxis(string axisName, float value) { axes[axisName] = value; }

        internal static void Reset() {
            holding.Clear(); held.Clear(); down.Clear(); axes.Clear(); mouse.Clear();
            joystick = null;
            mouseHeld = false;
        }

        internal static void BeginFrame() {
            down = new HashSet<KeyCode>(holding.Where(k => !held.Contains(k)));
            held = new HashSet<KeyCode>(holding);
        }

        internal static bool NextMouseEvent(out Event e) { return mouse.TryDequeue(out e); }
        internal static Event Repaint() { return new Event(EventType.Repaint, mouseAt); }
    }
}
