// Stand-in for the Unity engine, which can't be had here: the value types, the enums and the
// static services (Application, Time, Screen, Cursor, Debug) that the game's scripts call, with
// only the members they call. The player that runs the scripts is in UnityEngine.Player.cs.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine {
    public static class Mathf {
        public static int Clamp(int v, int min, int max) { return v < min ? min : v > max ? max : v; }
        public static float Clamp01(float v) { return v < 0 ? 0 : v > 1 ? 1 : v; }
        public static float Sqrt(float v) { return (float)Math.Sqrt(v); }
        public static int Abs(int v) { return Math.Abs(v); }
        public static float Round(float v) { return (float)Math.Round(v); }
        public static float Floor(float v) { return (float)Math.Floor(v); }
        public static int Min(int a, int b) { return Math.Min(a, b); }
        public static float Min(float a, float b) { return Math.Min(a, b); }
        public static float Max(float a, float b) { return Math.Max(a, b); }
    }

    public struct Color {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1, 1);
        public static Color black => new Color(0, 0, 0, 1);
        public static implicit operator Color(Color32 c) { return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f); }
    }

    public struct Color32 {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public struct Vector2 {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0, 0);
    }

    public struct Vector3 {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct Rect {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) {
            this.x = x; this.y = y; this.width = width; this.height = height;
        }
        public float xMax => x + width;
        public float yMax => y + height;
        public Vector2 center => new Vector2(x + width / 2, y + height / 2);
        public bool Contains(Vector2 p) { return p.x >= x && p.x < xMax && p.y >= y && p.y < yMax; }
    }

    // Only what the GUI makes of it: a scale along x and y.
    public struct Matrix4x4 {
        float sx, sy;
        public static Matrix4x4 identity => new Matrix4x4 { sx = 1, sy = 1 };
        public static Matrix4x4 Scale(Vector3 s) { return new Matrix4x4 { sx = s.x, sy = s.y }; }
        internal Vector2 MultiplyPoint(Vector2 p) { return new Vector2(sx * p.x, sy * p.y); }
        internal Matrix4x4 inverse => new Matrix4x4 { sx = 1 / sx, sy = 1 / sy };
    }

    public struct Resolution {
        public int width, height;
    }

    public enum FullScreenMode { Windowed }
    public enum TextureFormat { RGBA32 }
    public enum FilterMode { Point }
    public enum TextureWrapMode { Clamp, Repeat }
    public enum TextAnchor { UpperLeft, MiddleLeft, MiddleCenter }
    public enum CursorMode { Auto, ForceSoftware }

    public static class Application {
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static string version => typeof(Application).Assembly.GetName().Version.ToString();
        internal static bool quitting;
        // The player finishes the frame it is in, then stops.
        public static void Quit() { quitting = true; }
    }

    public static class Time {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        public static int frameCount { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
    }

    public static class Screen {
        // The stand-in display that the window sits on.
        public static Resolution currentResolution => new Resolution { width = 1280, height = 720 };
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static void SetResolution(int w, int h, FullScreenMode mode) { width = w; height = h; }

        // What the last repaint drew, for a driver to read: the pixels, top row first, and every
        // string with the screen rectangle it was drawn in.
        public static Color[] Pixels { get; private set; } = new Color[0];
        public static readonly List<(string Text, Rect Where)> Labels = new List<(string, Rect)>();
        internal static void Clear() {
            if (Pixels.Length != width * height) Pixels = new Color[width * height];
            Array.Fill(Pixels, Color.black);
            Labels.Clear();
        }
    }

    public static class Cursor {
        // The cursor last given, which a driver reads; null is the system arrow.
        public static Texture2D Current { get; private set; }
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { Current = texture; }
    }

    public static class Debug {
        public static void LogError(object message) { Console.Error.WriteLine(message); }
    }
}
