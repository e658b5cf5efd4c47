// Stand-in for the Unity engine's coroutine machinery: Coroutine, YieldInstruction, WaitForSeconds and
// AsyncOperation. EngineLoop ticks each running coroutine once a frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    // Done when the scene change or web request behind it has finished.
    public class AsyncOperation : YieldInstruction
    {
        internal volatile bool done;
        public bool isDone => done;
    }

    public sealed class Coroutine : YieldInstruction
    {
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly MonoBehaviour owner;
        internal bool done;
        int lastFrame;
        float resumeAt;
        AsyncOperation waitOp;
        Coroutine waitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal void Tick()
        {
            if (done) return;
            if (!owner.Live) { done = true; return; }
            if (EngineLoop.frame <= lastFrame || Time.time < resumeAt || (waitOp != null && !waitOp.isDone) || (waitFor != null && !waitFor.done)) return;
            Step();
        }

        // Runs until the next yield: null or a number waits a frame, WaitForSeconds game time, an
        // AsyncOperation or Coroutine until done; a nested IEnumerator runs as a sub-coroutine.
        internal void Step()
        {
            lastFrame = EngineLoop.frame;
            resumeAt = 0f;
            waitOp = null;
            waitFor = null;
            while (!done)
            {
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); done = true; return; }
                if (!more) { stack.Pop(); done = stack.Count == 0; continue; }
                switch (top.Current)
                {
                    case IEnumerator nested: stack.Push(nested); continue;
                    case WaitForSeconds w: resumeAt = Time.time + w.seconds; return;
                    case AsyncOperation op: waitOp = op; return;
                    case Coroutine c: waitFor = c; return;
                    default: return;
                }
            }
        }
    }
}
