// Stand-in for the Unity engine (not the engine): coroutines and yield instructions.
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

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    // Like the engine's: an IEnumerator that keeps the coroutine waiting a frame at a time.
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float seconds;
        float until = -1f;
        public WaitForSecondsRealtime(float time) { seconds = time; }
        public override bool keepWaiting
        {
            get
            {
                if (until < 0f) until = Time.unscaledTime + seconds;
                return Time.unscaledTime < until;
            }
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        static readonly List<Coroutine> running = new List<Coroutine>();
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        bool done, endOfFrame;
        int readyFrame;
        float readyTime;
        Coroutine waitFor;

        Coroutine(MonoBehaviour owner) { this.owner = owner; }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner);
            c.stack.Push(routine);
            owner.coroutines.Add(c);
            running.Add(c);
            c.Advance();
            return c;
        }

        internal void Stop()
        {
            done = true;
            owner.coroutines.Remove(this);
            running.Remove(this);
        }

        // Runs to the next yield; a nested IEnumerator runs inline as a sub-routine.
        void Advance()
        {
            while (!done)
            {
                IEnumerator top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e, owner);
                    Stop();
                    return;
                }
                if (done) return;
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0) Stop();
                    continue;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                waitFor = yielded as Coroutine;
                endOfFrame = yielded is WaitForEndOfFrame;
                readyTime = yielded is WaitForSeconds w ? Time.time + w.seconds : float.MinValue;
                readyFrame = Time.frameCount + 1;
                return;
            }
        }

        bool Due(bool endPhase)
        {
            if (endOfFrame || endPhase) return endOfFrame && endPhase;
            return Time.frameCount >= readyFrame && (waitFor == null || waitFor.done) && Time.time >= readyTime;
        }

        // Resumes every due coroutine: the frame's coroutine phase, or its end (WaitForEndOfFrame).
        internal static void ResumeDue(bool endPhase)
        {
            foreach (Coroutine c in running.ToArray())
                if (!c.done && c.Due(endPhase)) c.Advance();
        }

        internal static void Clear() => running.Clear();
    }
}
