// Stand-in for UnityEngine's Time and the coroutine yields: YieldInstruction, Coroutine, WaitForSeconds.
using System.Collections;
using System.Collections.Generic;
using EngineHost;

namespace UnityEngine
{
    /// <summary>Game time: each frame is Engine.FrameStep of unscaled time, scaled by timeScale.</summary>
    public static class Time
    {
        internal static float scale = 1f;

        public static float deltaTime => Engine.frameDelta;
        public static float unscaledDeltaTime => Engine.frameUnscaledDelta;
        public static float fixedDeltaTime => 0.02f;

        public static float timeScale
        {
            get => scale;
            set => scale = value < 0f ? 0f : value;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>A running coroutine: a stack of iterators (a nested IEnumerator runs to its end first).</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { Frame, Seconds, Routine }

        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal Wait wait;
        internal int waitFrame;      // frame of the last yield: nothing resumes in that frame
        internal double waitUntil;   // scaled time, for WaitForSeconds
        internal Coroutine waitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }
    }
}
