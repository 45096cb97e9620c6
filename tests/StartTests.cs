using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using StbImageSharp;
using UnityEngine;
using Xunit;

// The three starts: the program itself, as a person starts it, for the unattended runs; the plain
// start on the stand-in player until Game > Exit.
public class StartTests {
    static int Start(params string[] args) {
        ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardError = true };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Reversi3000.dll"));
        foreach (string a in args) start.ArgumentList.Add(a);
        using Process program = Process.Start(start);
        string errors = program.StandardError.ReadToEnd();
        Assert.True(program.WaitForExit(300_000), "the program did not quit");
        Assert.Equal("", errors);
        return program.ExitCode;
    }

    [Fact]
    public void SelfTest_WritesAReportOfItsSixStepsAllPassedAndQuits() {
        string report = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + "/r.json");
        Assert.Equal(0, Start("--self-test", report));
        using JsonDocument json = JsonDocument.Parse(File.ReadAllText(report));
        JsonElement[] steps = json.RootElement.GetProperty("steps").EnumerateArray().ToArray();
        Assert.Equal(new[] { "move", "act", "controls", "end scorer", "full game", "hud" },
                     steps.Select(s => s.GetProperty("step").GetString()));
        Assert.All(steps, s => Assert.True(s.GetProperty("passed").GetBoolean(), s.GetProperty("detail").GetString()));
    }

    [Fact]
    public void Screenshot_WritesThePngOfTheWindowRightSideUpAndQuits() {
        string shot = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
        Assert.Equal(0, Start("--screenshot", shot));
        ImageResult png = ImageResult.FromMemory(File.ReadAllBytes(shot), ColorComponents.RedGreenBlue);
        // The window is half of the stand-in's 1280 by 720 display wide and four fifths of it high,
        // so the GUI is scaled by 576 / 480: the board's cells are 45 units, from 86 across and 69
        // down.
        Assert.Equal((640, 576), (png.Width, png.Height));
        (int, int, int) At(float x, float y) {
            int o = ((int)(y * 1.2f) * png.Width + (int)(x * 1.2f)) * 3;
            return (png.Data[o], png.Data[o + 1], png.Data[o + 2]);
        }
        Assert.Equal((255, 255, 255), At(300, 8));         // the menu bar
        Assert.Equal((0, 0, 170), At(40, 300));            // the client area
        Assert.Equal((192, 192, 192), At(108, 91));        // the board's top left square
        Assert.Equal((0, 0, 0), At(86.2f, 200));           // the grid's left line
        Assert.Equal((128, 128, 128), At(300, 435));       // the 3D edge below the board
        Assert.Equal((0, 0, 0), At(300, 447));             // and its shadow
        Assert.Equal((255, 0, 0), At(243, 226));           // the human's disc on column 4 row 4
        Assert.Equal((0, 0, 255), At(288, 226));           // the computer's on column 5 row 4
        Assert.Contains((0, 0, 0), Enumerable.Range(0, 8).Select(i => At(222 + i * 0.5f, 226)));  // its rim
    }

    [Fact]
    public void PlainStart_RunsUntilGameExit() {
        GameDriver game = new GameDriver();
        Assert.True(game.Frames(30));
        game.Key(KeyCode.F10);
        // Pass, New, then past the separator to Exit.
        for (int i = 0; i < 3; i++) Assert.True(game.Key(KeyCode.DownArrow));
        Assert.False(game.Key(KeyCode.Return));
    }
}
