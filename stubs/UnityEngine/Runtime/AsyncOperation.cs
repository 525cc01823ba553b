// Stand-in for the Unity engine (UnityEngine): AsyncOperation, an operation that finishes later (web requests, scene
// loads). A coroutine that yields it waits while !isDone; `completed` is raised once on the main thread after it
// finishes (at once for a handler added after that).
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        private volatile bool m_IsDone;
        private float m_Progress;
        private bool m_CompletionRaised;
        private Action<AsyncOperation> m_Completed;
        private readonly object m_Lock = new object();

        public AsyncOperation()
        {
            allowSceneActivation = true;
        }

        public bool isDone { get { return m_IsDone; } }

        public float progress { get { return m_IsDone ? 1f : m_Progress; } }

        public int priority { get; set; }

        public bool allowSceneActivation { get; set; }

        public event Action<AsyncOperation> completed
        {
            add
            {
                bool callNow;
                lock (m_Lock)
                {
                    callNow = m_CompletionRaised;
                    if (!callNow) m_Completed += value;
                }
                if (callNow && value != null) value(this);
            }
            remove
            {
                lock (m_Lock) { m_Completed -= value; }
            }
        }

        internal void SetProgress(float value) { m_Progress = value; }

        /// <summary>Marks the operation finished (any thread) and raises `completed` on the main thread.</summary>
        internal void MarkDone()
        {
            m_IsDone = true;
            MainThreadDispatcher.Post(InvokeCompletionEvent);
        }

        internal void InvokeCompletionEvent()
        {
            Action<AsyncOperation> handlers;
            lock (m_Lock)
            {
                if (m_CompletionRaised) return;
                m_CompletionRaised = true;
                handlers = m_Completed;
                m_Completed = null;
            }
            if (handlers != null) handlers(this);
        }
    }
}
