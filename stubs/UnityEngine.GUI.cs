// Stand-in for the Unity engine's immediate-mode GUI and textures: GUI draws into the stand-in's
// screen (Screen.Pixels) on Repaint, under GUI.matrix and tinted by GUI.color. There are no fonts,
// so Label draws no glyphs and only keeps its string in Screen.Labels.
using System;
using System.IO;
using StbImageWriteSharp;

namespace UnityEngine {
    public enum EventType { MouseDown, MouseUp, MouseMove, MouseDrag, Repaint, Used }

    public sealed class Event {
        public static Event current { get; internal set; }
        public EventType type;
        public int button;
        readonly Vector2 screenPosition;
        internal Event(EventType type, Vector2 screenPosition) { this.type = type; this.screenPosition = screenPosition; }
        // In GUI units: the screen position through the inverse of the GUI.matrix in force now.
        public Vector2 mousePosition => GUI.matrix.inverse.MultiplyPoint(screenPosition);
        public void Use() { type = EventType.Used; }
    }

    public class Texture2D {
        internal readonly int width, height;
        // Row 0 is the bottom row.
        internal readonly Color[] pixels;
        public FilterMode filterMode;
        public TextureWrapMode wrapMode;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) {
            this.width = width; this.height = height;
            pixels = new Color[width * height];
        }
        public void SetPixel(int x, int y, Color color) { pixels[y * width + x] = color; }
        // The stand-in samples the pixels themselves, so there is nothing to upload.
        public void Apply() { }
        public byte[] EncodeToPNG() {
            byte[] rgba = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++) {
                    // PNG rows run from the top.
                    Color c = pixels[(height - 1 - y) * width + x];
                    int o = (y * width + x) * 4;
                    rgba[o] = Byte(c.r); rgba[o + 1] = Byte(c.g); rgba[o + 2] = Byte(c.b); rgba[o + 3] = Byte(c.a);
                }
            MemoryStream png = new MemoryStream();
            new ImageWriter().WritePng(rgba, width, height, ColorComponents.RedGreenBlueAlpha, png);
            return png.ToArray();
        }
        static byte Byte(float v) { return (byte)Math.Round(Mathf.Clamp01(v) * 255); }
    }

    public static class ScreenCapture {
        public static Texture2D CaptureScreenshotAsTexture() {
            Texture2D tex = new Texture2D(Screen.width, Screen.height);
            for (int y = 0; y < Screen.height; y++)
                Array.Copy(Screen.Pixels, y * Screen.width, tex.pixels, (Screen.height - 1 - y) * Screen.width, Screen.width);
            return tex;
        }
    }

    public sealed class GUIContent {
        public string text;
        public GUIContent(string text) { this.text = text; }
    }

    public sealed class RectOffset {
        public int left, right, top, bottom;
        public RectOffset(int left, int right, int top, int bottom) {
            this.left = left; this.right = right; this.top = top; this.bottom = bottom;
        }
    }

    public sealed class GUIStyleState {
        public Color textColor;
    }

    public sealed class GUIStyle {
        public int fontSize;
        public TextAnchor alignment;
        public bool wordWrap;
        public RectOffset padding = new RectOffset(0, 0, 0, 0);
        public GUIStyleState normal = new GUIStyleState();
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) {
            fontSize = other.fontSize; alignment = other.alignment; wordWrap = other.wordWrap;
            padding = other.padding;
            normal = new GUIStyleState { textColor = other.normal.textColor };
        }
        // A plain estimate with no font: each character six tenths of the font size wide.
        public Vector2 CalcSize(GUIContent content) {
            return new Vector2(content.text.Length * fontSize * 0.6f + padding.left + padding.right,
                               fontSize * 1.3f + padding.top + padding.bottom);
        }
    }

    public sealed class GUISkin {
        public GUIStyle label = new GUIStyle { fontSize = 13 };
    }

    public static class GUI {
        public static Matrix4x4 matrix = Matrix4x4.identity;
        public static Color color = Color.white;
        public static GUISkin skin { get; } = new GUISkin();

        public static void Label(Rect position, string text, GUIStyle style) {
            if (Event.current.type == EventType.Repaint) Screen.Labels.Add((text, OnScreen(position)));
        }

        // The rectangle through GUI.matrix, in screen pixels.
        static Rect OnScreen(Rect r) {
            Vector2 a = matrix.MultiplyPoint(new Vector2(r.x, r.y)), b = matrix.MultiplyPoint(new Vector2(r.xMax, r.yMax));
            return new Rect(a.x, a.y, b.x - a.x, b.y - a.y);
        }

        public static void DrawTexture(Rect position, Texture2D image) {
            DrawTextureWithTexCoords(position, image, new Rect(0, 0, 1, 1));
        }

        // Each screen pixel whose centre lies in the rectangle takes the texture's nearest pixel,
        // tinted by GUI.color and blended by its alpha. Tex coords run up from the bottom.
        public static void DrawTextureWithTexCoords(Rect position, Texture2D image, Rect texCoords) {
            if (Event.current.type != EventType.Repaint) return;
            Rect s = OnScreen(position);
            int x0 = Math.Max(0, (int)Math.Ceiling(s.x - 0.5f)), x1 = Math.Min(Screen.width, (int)Math.Ceiling(s.xMax - 0.5f));
            int y0 = Math.Max(0, (int)Math.Ceiling(s.y - 0.5f)), y1 = Math.Min(Screen.height, (int)Math.Ceiling(s.yMax - 0.5f));
            int[] tx = new int[Math.Max(0, x1 - x0)];
            for (int x = x0; x < x1; x++)
                tx[x - x0] = Texel(texCoords.x + (x + 0.5f - s.x) / s.width * texCoords.width, image.width, image.wrapMode);
            for (int y = y0; y < y1; y++) {
                float v = texCoords.y + (1 - (y + 0.5f - s.y) / s.height) * texCoords.height;
                int row = Texel(v, image.height, image.wrapMode) * image.width, at = y * Screen.width;
                for (int x = x0; x < x1; x++) {
                    Color t = image.pixels[row + tx[x - x0]];
                    float alpha = t.a * color.a;
                    ref Color d = ref Screen.Pixels[at + x];
                    d.r += (t.r * color.r - d.r) * alpha;
                    d.g += (t.g * color.g - d.g) * alpha;
                    d.b += (t.b * color.b - d.b) * alpha;
                }
            }
        }

        static int Texel(float coord, int size, TextureWrapMode wrap) {
            int i = (int)Math.Floor(coord * size);
            return wrap == TextureWrapMode.Repeat ? (i % size + size) % size : Math.Clamp(i, 0, size - 1);
        }
    }
}
