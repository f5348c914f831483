// Stand-in for Unity engine's coroutines and yield instructions: Coroutine, YieldInstruction, CustomYieldInstruction,
// WaitForSeconds (scaled time), WaitForEndOfFrame, AsyncOperation; nested IEnumerator and Coroutine.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public void Reset()
        {
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    // A coroutine that yields it resumes on the first frame where isDone is true.
    public class AsyncOperation : YieldInstruction
    {
        bool done;

        /// <summary>
        /// Unity's isDone is not virtual, and its AsyncOperation also has progress, priority,
        /// allowSceneActivation and a completed event, which this stub lacks.
        /// </summary>
        public virtual bool isDone => done;

        protected internal void MarkDone()
        {
            done = true;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool finished;
        object waitingFor;
        int waitFrame;
        float resumeTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal void Stop()
        {
            finished = true;
        }

        internal bool WaitsFor(Coroutine other) => ReferenceEquals(waitingFor, other) && Engine.Frame > waitFrame;

        internal bool Ready()
        {
            if (Engine.Frame <= waitFrame)
            {
                return false;
            }
            switch (waitingFor)
            {
                case WaitForSeconds _:
                    return Time.time >= resumeTime;
                case AsyncOperation operation:
                    return operation.isDone;
                case Coroutine other:
                    return other.finished;
                default:
                    return true;
            }
        }

        // Runs the coroutine up to its next yield; nested IEnumerators (and CustomYieldInstructions) run inside it.
        internal void Step()
        {
            while (!finished)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    finished = true;
                    Debug.LogException(e);
                    return;
                }
                if (finished)
                {
                    return;
                }
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0)
                    {
                        finished = true;
                        Coroutines.ResumeWaitingFor(this);
                    }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                waitingFor = current;
                waitFrame = Engine.Frame;
                if (current is WaitForSeconds wait)
                {
                    resumeTime = Time.time + wait.seconds;
                }
                else if (current is WaitForEndOfFrame)
                {
                    Coroutines.WaitForEndOfFrame(this);
                }
                return;
            }
        }
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> running = new List<Coroutine>();
        static List<Coroutine> endOfFrame = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine(owner, routine);
            running.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        internal static void WaitForEndOfFrame(Coroutine coroutine) => endOfFrame.Add(coroutine);

        // A coroutine that yielded another one resumes as soon as that one ends.
        internal static void ResumeWaitingFor(Coroutine finished)
        {
            foreach (Coroutine coroutine in running.ToArray())
            {
                if (!coroutine.finished && coroutine.WaitsFor(finished))
                {
                    coroutine.Step();
                }
            }
        }

        // After Update: coroutines whose wait is over.
        internal static void ResumeWaiting()
        {
            foreach (Coroutine coroutine in running.ToArray())
            {
                if (!coroutine.finished && !endOfFrame.Contains(coroutine) && coroutine.Ready())
                {
                    coroutine.Step();
                }
            }
            running.RemoveAll(c => c.finished);
        }

        // End of the frame: coroutines that yielded WaitForEndOfFrame before it.
        internal static void ResumeAtEndOfFrame()
        {
            List<Coroutine> batch = endOfFrame;
            endOfFrame = new List<Coroutine>();
            foreach (Coroutine coroutine in batch)
            {
                coroutine.Step();
            }
            running.RemoveAll(c => c.finished);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine coroutine in running)
            {
                if (ReferenceEquals(coroutine.owner, owner))
                {
                    coroutine.Stop();
                }
            }
        }

        internal static void Clear()
        {
            running.Clear();
            endOfFrame.Clear();
        }
    }
}
