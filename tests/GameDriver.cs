using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The tests share the engine's, the pad's and the stand-in's static state, so they run one by one.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs ReversiGame on the stand-in player, plain start, and works its devices as a person would.
sealed class GameDriver {
    public readonly Player Player = new Player(new ReversiGame());

    public GameDriver() { Frames(3); }

    // Returns false once the program has quit.
    public bool Frames(int n) {
        bool running = true;
        for (int i = 0; i < n && running; i++) running = Player.Frame();
        return running;
    }

    // Long enough for a turn or a hint to be shown: two flickers of 0.24 s at 60 frames a second.
    public void Idle() { Frames(45); }

    // Holds the keys together for a frame, then lets go of them for one.
    public bool Key(params KeyCode[] keys) {
        foreach (KeyCode k in keys) Devices.Hold(k);
        Frames(1);
        foreach (KeyCode k in keys) Devices.Release(k);
        return Frames(1);
    }

    // The centre of a board square in screen pixels, by the layout that ReversiGame draws: a GUI
    // scaled to 480 units high, a 20-unit menu bar, and a cell a tenth of the lesser side below it.
    public static Vector2 Square(int col, int row) {
        float scale = Screen.height / 480f, w = Screen.width / scale, h = Screen.height / scale - 20;
        int cell = (int)Math.Min(w, h) / 10, left = ((int)w - cell * 8) / 2, top = ((int)h - cell * 8) / 2;
        return new Vector2((left + (col + 0.5f) * cell) * scale, (20 + top + (row + 0.5f) * cell) * scale);
    }

    public static Vector2 TextAt(string text) {
        Rect r = Screen.Labels.First(l => l.Text == text).Where;
        return r.center;
    }

    public void Click(Vector2 at) { Press(at, at); }

    public void Press(Vector2 down, Vector2 up) {
        Devices.MouseDown(down.x, down.y);
        Frames(1);
        Devices.MouseUp(up.x, up.y);
        Frames(1);
    }

    public static bool Shows(string text) { return Screen.Labels.Any(l => l.Text.Contains(text)); }

    public static Color Pixel(Vector2 at) { return Screen.Pixels[(int)at.y * Screen.width + (int)at.x]; }

    public static void AssertColour(Color expected, Color actual) {
        Assert.Equal(expected.r, actual.r, 2);
        Assert.Equal(expected.g, actual.g, 2);
        Assert.Equal(expected.b, actual.b, 2);
    }

    // Lays out a position on the live board, all else empty: "H12 C13" puts the human's piece on
    // square 12 and the computer's on 13.
    public static void SetBoard(string pieces) {
        ReversiEngine.InitBoards();
        foreach (int centre in new[] { 44, 45, 54, 55 }) ReversiEngine.DS[ReversiEngine.B0 + centre] = ReversiEngine.EMPTY;
        foreach (string p in pieces.Split(' '))
            ReversiEngine.DS[ReversiEngine.B0 + int.Parse(p.Substring(1))] = (byte)(p[0] == 'H' ? ReversiEngine.HUMAN : ReversiEngine.COMP);
    }

    public static Vector2 SquareOf(int sq) { return Square(ReversiEngine.ScreenX(sq), ReversiEngine.ScreenY(sq)); }
}
