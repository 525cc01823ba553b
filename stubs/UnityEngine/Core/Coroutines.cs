// Stand-in for the Unity engine (UnityEngine): coroutines and the yield instructions (YieldInstruction, Coroutine,
// CustomYieldInstruction, WaitForSeconds, WaitForSecondsRealtime, WaitUntil, WaitWhile, WaitForEndOfFrame,
// WaitForFixedUpdate). StartCoroutine runs the routine at once up to its first yield; after that the frame loop
// (EngineLoop.Step) resumes it: `null` and unknown objects wait one frame, WaitForSeconds waits scaled Time.time,
// a yielded IEnumerator (CustomYieldInstructions too) runs inline as a sub-coroutine, a yielded Coroutine is waited
// for, an object with a bool `isDone` (AsyncOperation-like) is polled each frame, WaitForEndOfFrame resumes after
// LateUpdate, WaitForFixedUpdate after the next fixed step. A coroutine stops when its MonoBehaviour is destroyed or
// its GameObject deactivated; an exception thrown by it is logged with Debug.LogException and ends only that coroutine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum WaitKind { None, NextFrame, Seconds, EndOfFrame, FixedUpdate, OtherCoroutine, Poll }

        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal string m_MethodName;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        internal WaitKind m_Wait;
        internal int m_ReadyFrame;
        internal float m_ResumeTime;
        internal Func<bool> m_Poll;
        internal List<Coroutine> m_Waiters;

        internal Coroutine() { }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current { get { return null; } }

        public bool MoveNext() { return keepWaiting; }

        public virtual void Reset() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    /// <summary>Waits the given seconds of unscaled time (Time.unscaledTime, advanced by the frame loop).</summary>
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float m_WaitUntilTime = -1f;

        public float waitTime { get; set; }

        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting
        {
            get
            {
                // The clock here is Time.unscaledTime, whereas Unity's WaitForSecondsRealtime
                // reads Time.realtimeSinceStartup. The wait is therefore measured in frame-loop
                // time, and every check within one frame sees the same value.
                if (m_WaitUntilTime < 0f) m_WaitUntilTime = Time.unscaledTime + waitTime;
                bool wait = Time.unscaledTime < m_WaitUntilTime;
                if (!wait) m_WaitUntilTime = -1f;
                return wait;
            }
        }

        public override void Reset() { m_WaitUntilTime = -1f; }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;

        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }

        public override bool keepWaiting { get { return !m_Predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;

        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }

        public override bool keepWaiting { get { return m_Predicate(); } }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }
}

namespace UnityEngine.StandIn
{
    /// <summary>Runs the coroutines of all MonoBehaviours; driven by EngineLoop.Step.</summary>
    internal static class CoroutineScheduler
    {
        private static readonly List<Coroutine> s_Active = new List<Coroutine>();
        internal static bool s_InEndOfFrame;

        private const int MaxInlineSteps = 100000;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (owner.m_Destroyed || owner.m_GameObject == null || !owner.m_GameObject.activeInHierarchy)
            {
                string goName = owner.m_GameObject != null ? owner.m_GameObject.name : owner.GetType().Name;
                Debug.LogError("Coroutine couldn't be started because the the game object '" + goName + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine();
            co.m_Owner = owner;
            co.m_Routine = routine;
            co.m_MethodName = methodName;
            co.m_Stack.Push(routine);
            owner.m_Coroutines.Add(co);
            s_Active.Add(co);
            Advance(co);
            return co;
        }

        internal static void Stop(Coroutine co)
        {
            if (co.m_Done) return;
            End(co);
        }

        private static void End(Coroutine co)
        {
            co.m_Done = true;
            co.m_Wait = Coroutine.WaitKind.None;
            co.m_Poll = null;
            co.m_Stack.Clear();
            if (co.m_Owner != null) co.m_Owner.m_Coroutines.Remove(co);
            List<Coroutine> waiters = co.m_Waiters;
            co.m_Waiters = null;
            if (waiters == null) return;
            foreach (Coroutine w in waiters)
            {
                if (w.m_Done || w.m_Wait != Coroutine.WaitKind.OtherCoroutine) continue;
                w.m_Wait = Coroutine.WaitKind.None;
                Advance(w);
            }
        }

        /// <summary>Moves the coroutine on until it yields something to wait for, or ends.</summary>
        private static void Advance(Coroutine co)
        {
            int steps = 0;
            while (!co.m_Done)
            {
                // This cap differs from Unity, where a coroutine that keeps going without yielding
                // blocks the frame. Here, after 100000 inline steps (nested enumerators finishing,
                // already-done coroutines yielded), the coroutine is made to wait for the next
                // frame.
                if (++steps > MaxInlineSteps)
                {
                    WaitFrames(co, Coroutine.WaitKind.NextFrame);
                    return;
                }
                IEnumerator top = co.m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    if (!co.m_Done) End(co);
                    return;
                }
                if (co.m_Done) return;
                if (!moved)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0)
                    {
                        End(co);
                        return;
                    }
                    continue;
                }
                object yielded = top.Current;
                if (yielded == null)
                {
                    WaitFrames(co, Coroutine.WaitKind.NextFrame);
                    return;
                }
                WaitForSeconds seconds = yielded as WaitForSeconds;
                if (seconds != null)
                {
                    co.m_ResumeTime = Time.time + seconds.m_Seconds;
                    WaitFrames(co, Coroutine.WaitKind.Seconds);
                    return;
                }
                if (yielded is WaitForEndOfFrame)
                {
                    co.m_Wait = Coroutine.WaitKind.EndOfFrame;
                    co.m_ReadyFrame = s_InEndOfFrame ? Time.frameCount + 1 : Time.frameCount;
                    return;
                }
                if (yielded is WaitForFixedUpdate)
                {
                    // The coroutine becomes ready only in a later frame's fixed phase, because
                    // RunKind skips m_ReadyFrame > frameCount. If one frame runs several fixed
                    // steps, yielding this inside one of them skips the rest of that frame's
                    // steps. Unity resumes such a coroutine after the very next physics step.
                    WaitFrames(co, Coroutine.WaitKind.FixedUpdate);
                    return;
                }
                Coroutine other = yielded as Coroutine;
                if (other != null)
                {
                    if (other.m_Done) continue;
                    co.m_Wait = Coroutine.WaitKind.OtherCoroutine;
                    if (other.m_Waiters == null) other.m_Waiters = new List<Coroutine>();
                    other.m_Waiters.Add(co);
                    return;
                }
                IEnumerator nested = yielded as IEnumerator;
                if (nested != null)
                {
                    co.m_Stack.Push(nested);
                    continue;
                }
                // Unity waits on AsyncOperation specially and treats other unknown objects as a
                // one-frame wait. This stub goes further: it polls, once per frame after Update,
                // any yielded object with a public bool isDone or IsDone property, found by
                // reflection and cached per type.
                Func<bool> poll = MakeIsDonePoll(yielded);
                if (poll != null)
                {
                    co.m_Poll = poll;
                    WaitFrames(co, Coroutine.WaitKind.Poll);
                    return;
                }
                WaitFrames(co, Coroutine.WaitKind.NextFrame);
                return;
            }
        }

        private static void WaitFrames(Coroutine co, Coroutine.WaitKind kind)
        {
            co.m_Wait = kind;
            co.m_ReadyFrame = Time.frameCount + 1;
        }

        private static readonly Dictionary<Type, PropertyInfo> s_IsDoneProps = new Dictionary<Type, PropertyInfo>();

        private static Func<bool> MakeIsDonePoll(object yielded)
        {
            Type t = yielded.GetType();
            PropertyInfo prop;
            if (!s_IsDoneProps.TryGetValue(t, out prop))
            {
                prop = t.GetProperty("isDone", BindingFlags.Instance | BindingFlags.Public);
                if (prop == null) prop = t.GetProperty("IsDone", BindingFlags.Instance | BindingFlags.Public);
                if (prop != null && prop.PropertyType != typeof(bool)) prop = null;
                s_IsDoneProps[t] = prop;
            }
            if (prop == null) return null;
            return () => (bool)prop.GetValue(yielded);
        }

        /// <summary>Resumes the coroutines waiting for the next frame, for seconds, or for a polled condition (after Update).</summary>
        internal static void RunUpdatePhase()
        {
            int frame = Time.frameCount;
            int count = s_Active.Count;
            for (int i = 0; i < count; i++)
            {
                Coroutine co = s_Active[i];
                if (co.m_Done || co.m_ReadyFrame > frame) continue;
                switch (co.m_Wait)
                {
                    case Coroutine.WaitKind.NextFrame:
                        break;
                    case Coroutine.WaitKind.Seconds:
                        if (Time.time < co.m_ResumeTime) continue;
                        break;
                    case Coroutine.WaitKind.Poll:
                        bool done;
                        try
                        {
                            done = co.m_Poll();
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                            End(co);
                            continue;
                        }
                        if (!done) continue;
                        co.m_Poll = null;
                        break;
                    default:
                        continue;
                }
                co.m_Wait = Coroutine.WaitKind.None;
                Advance(co);
            }
        }

        internal static void RunFixedPhase()
        {
            RunKind(Coroutine.WaitKind.FixedUpdate);
        }

        internal static void RunEndOfFramePhase()
        {
            s_InEndOfFrame = true;
            try
            {
                RunKind(Coroutine.WaitKind.EndOfFrame);
            }
            finally
            {
                s_InEndOfFrame = false;
            }
        }

        private static void RunKind(Coroutine.WaitKind kind)
        {
            int frame = Time.frameCount;
            int count = s_Active.Count;
            for (int i = 0; i < count; i++)
            {
                Coroutine co = s_Active[i];
                if (co.m_Done || co.m_Wait != kind || co.m_ReadyFrame > frame) continue;
                co.m_Wait = Coroutine.WaitKind.None;
                Advance(co);
            }
        }

        internal static void Compact()
        {
            s_Active.RemoveAll(c => c.m_Done);
        }

        internal static void Clear()
        {
            foreach (Coroutine co in s_Active)
            {
                co.m_Done = true;
                co.m_Waiters = null;
                if (co.m_Owner != null) co.m_Owner.m_Coroutines.Clear();
            }
            s_Active.Clear();
        }
    }
}
