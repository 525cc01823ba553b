// Stand-in for the Unity engine (UnityEngine): the engine's main-thread hand-off for the stand-ins in this folder
// group (web requests, scene loads, video players). Work finished on other threads, and per-frame checks, run on
// the main thread once a frame, from the frame loop's EngineLoop.OnFrame (after Update).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
    internal static class MainThreadDispatcher
    {
        private static readonly ConcurrentQueue<Action> s_Queue = new ConcurrentQueue<Action>();
        private static readonly List<Func<bool>> s_FrameChecks = new List<Func<bool>>();
        private static bool s_Hooked;

        /// <summary>Makes sure the dispatcher is driven by the frame loop.</summary>
        internal static void EnsureRunner()
        {
            if (s_Hooked) return;
            s_Hooked = true;
            EngineLoop.OnFrame += RunFrame;
        }

        /// <summary>Runs the action on the main thread in the next frame (safe to call from any thread).</summary>
        internal static void Post(Action action)
        {
            s_Queue.Enqueue(action);
        }

        /// <summary>Calls the check once a frame (from the next frame on) until it returns false. Main thread only.</summary>
        internal static void EveryFrame(Func<bool> check)
        {
            EnsureRunner();
            s_FrameChecks.Add(check);
        }

        /// <summary>Drops pending work and per-frame checks (for EngineLoop.Reset between tests).</summary>
        internal static void Clear()
        {
            Action dropped;
            while (s_Queue.TryDequeue(out dropped)) { }
            s_FrameChecks.Clear();
        }

        private static void RunFrame()
        {
            Action action;
            int pending = s_Queue.Count;
            // Only what was queued before this frame: work queued while running waits for the next frame.
            for (int i = 0; i < pending && s_Queue.TryDequeue(out action); i++)
            {
                try { action(); }
                catch (Exception e) { Debug.LogException(e); }
            }
            if (s_FrameChecks.Count == 0) return;
            Func<bool>[] checks = s_FrameChecks.ToArray();
            foreach (Func<bool> check in checks)
            {
                bool keep;
                try { keep = check(); }
                catch (Exception e) { Debug.LogException(e); keep = false; }
                if (!keep) s_FrameChecks.Remove(check);
            }
        }
    }
}
