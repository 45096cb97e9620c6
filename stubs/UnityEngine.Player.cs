// Stand-in for the Unity player: MonoBehaviour with its coroutines, the yield instructions, and
// the frame loop that calls a behaviour's Awake, Start, Update and OnGUI by name, as the player
// does. Main does the player's part for the game: it builds ReversiGame, where the player would
// build it from the scene, and runs frames until Application.Quit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine {
    public class MonoBehaviour {
        internal readonly List<Routine> routines = new List<Routine>();
        // The routine runs at once up to its first yield.
        public void StartCoroutine(IEnumerator routine) {
            Routine r = new Routine(routine);
            routines.Add(r);
            r.Step();
        }
    }

    public sealed class WaitForSecondsRealtime {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }

    public sealed class WaitForEndOfFrame { }

    internal sealed class Routine {
        // A yielded IEnumerator runs nested on top, and the one below waits until it ends.
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal int readyFrame;
        internal float readyTime;
        internal bool atEndOfFrame;
        internal bool Done => stack.Count == 0;
        internal Routine(IEnumerator e) { stack.Push(e); }

        internal void Step() {
            while (stack.Count > 0) {
                IEnumerator top = stack.Peek();
                if (!top.MoveNext()) { stack.Pop(); continue; }
                if (top.Current is IEnumerator inner) { stack.Push(inner); continue; }
                // null and every other value wait for the next frame.
                readyFrame = Time.frameCount + 1;
                readyTime = 0;
                atEndOfFrame = top.Current is WaitForEndOfFrame;
                if (atEndOfFrame) readyFrame = Time.frameCount;
                if (top.Current is WaitForSecondsRealtime w) readyTime = Time.realtimeSinceStartup + w.seconds;
                return;
            }
        }

        internal bool Ready(bool endOfFrame) {
            return !Done && atEndOfFrame == endOfFrame && Time.frameCount >= readyFrame
                && Time.realtimeSinceStartup >= readyTime;
        }
    }

    public sealed class Player {
        readonly MonoBehaviour behaviour;
        readonly Action update, onGUI;
        float nextFrame;

        public static int Main() {
            Player player = new Player(new ReversiGame());
            while (player.Frame()) { }
            return 0;
        }

        public Player(MonoBehaviour behaviour) {
            Application.quitting = false;
            Devices.Reset();
            this.behaviour = behaviour;
            update = Message("Update");
            onGUI = Message("OnGUI");
            Message("Awake")?.Invoke();
            Message("Start")?.Invoke();
        }

        Action Message(string name) {
            MethodInfo m = behaviour.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return m == null ? null : (Action)m.CreateDelegate(typeof(Action), behaviour);
        }

        // One frame: input, Update, the coroutines, OnGUI for each mouse event and for Repaint,
        // then the coroutines waiting for the end of the frame. Returns false once Quit is called.
        public bool Frame() {
            if (Application.targetFrameRate > 0) {
                float wait = nextFrame - Time.realtimeSinceStartup;
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
                nextFrame = Math.Max(nextFrame, Time.realtimeSinceStartup) + 1f / Application.targetFrameRate;
            }
            Time.frameCount++;
            Time.unscaledTime = Time.realtimeSinceStartup;
            Devices.BeginFrame();
            update?.Invoke();
            RunRoutines(false);
            while (Devices.NextMouseEvent(out Event e)) OnGUI(e);
            Screen.Clear();
            OnGUI(Devices.Repaint());
            RunRoutines(true);
            behaviour.routines.RemoveAll(r => r.Done);
            return !Application.quitting;
        }

        void RunRoutines(bool endOfFrame) {
            foreach (Routine r in behaviour.routines.ToArray())
                if (r.Ready(endOfFrame)) r.Step();
        }

        void OnGUI(Event e) {
            GUI.matrix = Matrix4x4.identity;
            GUI.color = Color.white;
            Event.current = e;
            onGUI?.Invoke();
        }
    }
}
