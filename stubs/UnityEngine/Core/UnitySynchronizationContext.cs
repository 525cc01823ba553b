// Stand-in for the Unity engine (UnityEngine): the main thread's SynchronizationContext that Unity installs, so that
// an `await` begun on the main thread resumes on the main thread in a later frame, and an exception escaping an
// `async void` method is logged (Debug.LogException) instead of ending the process. EngineLoop.Step puts it in place
// for the frame it runs; what is posted to it runs from the frame loop through MainThreadDispatcher.
using System.Threading;

namespace UnityEngine.StandIn
{
    internal sealed class UnitySynchronizationContext : SynchronizationContext
    {
        internal static readonly UnitySynchronizationContext Instance = new UnitySynchronizationContext();

        private int m_MainThreadId = -1;

        private UnitySynchronizationContext()
        {
        }

        /// <summary>Makes this the current thread's context (the thread that runs the frames); returns the one it replaces.</summary>
        internal static SynchronizationContext Enter()
        {
            SynchronizationContext previous = Current;
            Instance.m_MainThreadId = Thread.CurrentThread.ManagedThreadId;
            MainThreadDispatcher.EnsureRunner();
            SetSynchronizationContext(Instance);
            return previous;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            MainThreadDispatcher.Post(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread.ManagedThreadId == m_MainThreadId)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                MainThreadDispatcher.Post(() =>
                {
                    try
                    {
                        d(state);
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }
    }
}
