/*
 * Logs the simulated Right button once a frame while it is held for about 0.8 s, with one released
 * frame before and after. The test then checks that Down comes only on the first held frame and
 * Held on every held frame. Repeat must come on that first frame, again after about 0.4 s, and
 * then every 0.12 to 0.17 s.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The pad's press edge, hold and auto-repeat, read once a frame as ReversiGame reads them.
public class PadTests {
    sealed class Probe : MonoBehaviour {
        public readonly List<(bool Down, bool Held, bool Repeat, float Time)> Frames =
            new List<(bool, bool, bool, float)>();
        /// <summary>
        /// At 60 frames a second, frames are about 17 ms apart, fine enough for the timing windows
        /// below.
        /// </summary>
        void Awake() { Application.targetFrameRate = 60; }
        void Update() {
            Frames.Add((Pad.Down(PadButton.Right), Pad.Held(PadButton.Right), Pad.Repeat(PadButton.Right), Time.unscaledTime));
        }
    }

    [Fact]
    public void SimulatedPad_DownOnThePressEdgeHeldWhileHeldAndRepeatAfterItsDelayAtItsRate() {
        Probe probe = new Probe();
        Player player = new Player(probe);
        Pad.Simulated = true;
        try {
            // One released frame comes first, so the first record must show the button not held.
            player.Frame();
            Pad.SimHeld[(int)PadButton.Right] = true;
            float start = Time.realtimeSinceStartup;
            while (Time.realtimeSinceStartup - start < 0.8f) player.Frame();
            Pad.SimHeld[(int)PadButton.Right] = false;
            player.Frame();
        } finally {
            Pad.Simulated = false;
            Pad.SimHeld[(int)PadButton.Right] = false;
        }
        // Only the records between the first and last frames come while the button is held.
        var held = probe.Frames.Skip(1).SkipLast(1).ToList();
        Assert.False(probe.Frames[0].Held);
        Assert.False(probe.Frames.Last().Held);
        Assert.All(held, f => Assert.True(f.Held));
        Assert.Equal(new[] { true }.Concat(Enumerable.Repeat(false, held.Count - 1)), held.Select(f => f.Down));
        float[] repeats = held.Where(f => f.Repeat).Select(f => f.Time).ToArray();
        Assert.Equal(held[0].Time, repeats[0]);
        Assert.InRange(repeats[1] - repeats[0], 0.4f, 0.45f);
        // With a 0.15 s interval, repeats come at 0, about 0.4, 0.55 and 0.7 s, which gives 4 in
        // the 0.8 s hold; shorter intervals allow up to 6.
        Assert.InRange(repeats.Length, 4, 6);
        for (int i = 2; i < repeats.Length; i++) Assert.InRange(repeats[i] - repeats[i - 1], 0.12f, 0.17f);
    }
}
