// Stand-in for Unity's coroutine scheduler (Unity engine): Coroutine and the yield instructions src/ uses.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>
    /// Unity derives WaitForSecondsRealtime from CustomYieldInstruction; this stub makes it a
    /// YieldInstruction that Coroutine.Step handles itself.
    /// </summary>
    public class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { Frame, Time, Realtime, EndOfFrame, Fixed, Other, Done }

        readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal Wait wait = Wait.Frame;
        internal float until;
        internal int frame;
        Coroutine other;
        AsyncOperation operation;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            root = routine;
            stack.Push(routine);
        }

        internal bool Done => wait == Wait.Done;

        internal void Stop()
        {
            wait = Wait.Done;
            owner.coroutines.Remove(this);
        }

        internal bool Ready(Wait phase)
        {
            switch (wait)
            {
                case Wait.Frame: return phase == Wait.Frame && frame < Time.frameCount;
                case Wait.Time: return phase == Wait.Frame && Time.time >= until;
                case Wait.Realtime: return phase == Wait.Frame && Time.realtimeSinceStartup >= until;
                case Wait.EndOfFrame: return phase == Wait.EndOfFrame;
                case Wait.Fixed: return phase == Wait.Fixed;
                case Wait.Other:
                    if (phase != Wait.Frame) return false;
                    if (other != null) return other.Done;
                    return operation == null || operation.isDone;
                default: return false;
            }
        }

        // Runs the routine up to its next yield and records what it waits for.
        internal void Step()
        {
            while (stack.Count > 0)
            {
                if (wait == Wait.Done) return;
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (wait == Wait.Done) return;
                if (!more) { stack.Pop(); continue; }
                object y = top.Current;
                frame = Time.frameCount;
                other = null;
                operation = null;
                switch (y)
                {
                    case WaitForSeconds w: wait = Wait.Time; until = Time.time + w.seconds; return;
                    case WaitForSecondsRealtime r: wait = Wait.Realtime; until = Time.realtimeSinceStartup + r.seconds; return;
                    case WaitForEndOfFrame _: wait = Wait.EndOfFrame; return;
                    case WaitForFixedUpdate _: wait = Wait.Fixed; return;
                    case Coroutine c: wait = Wait.Other; other = c; return;
                    case AsyncOperation op: wait = Wait.Other; operation = op; return;
                    case IEnumerator nested: stack.Push(nested); continue;
                    default: wait = Wait.Frame; return;
                }
            }
            Stop();
        }
    }
}
