// Stand-in for the Unity engine: coroutines (Coroutine, the yield instructions) and Invoke timers.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_root;
        internal string m_methodName;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_done;
        internal Coroutines.Wait m_wait;
        internal int m_waitFrame;
        internal double m_waitUntil;
        internal object m_waitOn;

        internal Coroutine()
        {
        }
    }

    static class Coroutines
    {
        internal enum Wait { Frame, Seconds, FixedUpdate, Routine, Async }

        static readonly List<Coroutine> s_all = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (!owner.m_gameObject.activeInHierarchy)
            {
                Debug.LogError("StartCoroutine on " + owner.name + ": its object is inactive, so nothing runs.");
                return null;
            }
            Coroutine c = new Coroutine();
            c.m_owner = owner;
            c.m_root = routine;
            c.m_methodName = methodName;
            c.m_stack.Push(routine);
            s_all.Add(c);
            Step(c);
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine c in s_all)
            {
                if (c.m_owner == (object)owner && !c.m_done && match(c)) Finish(c);
            }
        }

        static void Finish(Coroutine c)
        {
            c.m_done = true;
            c.m_stack.Clear();
        }

        static void Step(Coroutine c)
        {
            while (!c.m_done)
            {
                IEnumerator top = c.m_stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    PlayerLoop.LogException(e);
                    Finish(c);
                    return;
                }
                if (c.m_done) return;
                if (!moved)
                {
                    c.m_stack.Pop();
                    if (c.m_stack.Count == 0)
                    {
                        Finish(c);
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                c.m_waitOn = null;
                c.m_waitFrame = PlayerLoop.InFrame ? Time.s_frameCount : Time.s_frameCount - 1;
                if (y is WaitForSeconds ws)
                {
                    c.m_wait = Wait.Seconds;
                    c.m_waitUntil = Time.s_time + ws.m_Seconds;
                }
                else if (y is WaitForFixedUpdate)
                {
                    c.m_wait = Wait.FixedUpdate;
                }
                else if (y is Coroutine other)
                {
                    if (other.m_done) continue;
                    c.m_wait = Wait.Routine;
                    c.m_waitOn = other;
                }
                else if (y is AsyncOperation op)
                {
                    if (op.isDone) continue;
                    c.m_wait = Wait.Async;
                    c.m_waitOn = op;
                }
                else if (y is IEnumerator nested)
                {
                    c.m_stack.Push(nested);
                    continue;
                }
                else
                {
                    c.m_wait = Wait.Frame;
                }
                return;
            }
        }

        static bool Ready(Coroutine c)
        {
            bool later = Time.s_frameCount > c.m_waitFrame;
            switch (c.m_wait)
            {
                case Wait.Frame:
                    return later;
                case Wait.Seconds:
                    return later && Time.s_time + 1e-6 >= c.m_waitUntil;
                case Wait.Routine:
                    return ((Coroutine)c.m_waitOn).m_done;
                case Wait.Async:
                    return ((AsyncOperation)c.m_waitOn).isDone;
                default:
                    return false;
            }
        }

        static bool Alive(Coroutine c)
        {
            if (c.m_done) return false;
            if (c.m_owner.m_destroyed || !c.m_owner.m_gameObject.activeInHierarchy)
            {
                Finish(c);
                return false;
            }
            return true;
        }

        // After Update: the coroutines whose wait is over go on.
        internal static void ResumeFrame()
        {
            foreach (Coroutine c in s_all.ToArray())
            {
                if (Alive(c) && Ready(c)) Step(c);
            }
            s_all.RemoveAll(c => c.m_done);
        }

        internal static void ResumeWaiting(Wait kind)
        {
            foreach (Coroutine c in s_all.ToArray())
            {
                if (Alive(c) && c.m_wait == kind) Step(c);
            }
        }

        internal static void Clear()
        {
            foreach (Coroutine c in s_all) Finish(c);
            s_all.Clear();
        }
    }

    static class Invokes
    {
        sealed class Entry
        {
            internal MonoBehaviour owner;
            internal string name;
            internal double due;
            internal bool cancelled;
        }

        static readonly List<Entry> s_all = new List<Entry>();

        internal static void Add(MonoBehaviour owner, string name, float time)
        {
            s_all.Add(new Entry { owner = owner, name = name, due = Time.s_time + time });
        }

        internal static void Cancel(MonoBehaviour owner)
        {
            foreach (Entry e in s_all)
            {
                if (e.owner == (object)owner) e.cancelled = true;
            }
        }

        internal static void Process()
        {
            foreach (Entry e in s_all.ToArray())
            {
                if (e.cancelled) continue;
                if (e.owner.m_destroyed)
                {
                    e.cancelled = true;
                    continue;
                }
                if (Time.s_time + 1e-6 < e.due) continue;
                e.cancelled = true;
                if (!Lifecycle.CallByName(e.owner, e.name))
                    Debug.LogError("Invoke(\"" + e.name + "\"): " + e.owner.GetType().Name + " has no such method.");
            }
            s_all.RemoveAll(e => e.cancelled);
        }

        internal static void Clear()
        {
            s_all.Clear();
        }
    }
}
