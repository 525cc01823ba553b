// Stand-in for Unity's Addressables package (UnityEngine.ResourceManagement.AsyncOperations): the asynchronous
// operation of a load (IAsyncOperation<T>, AsyncOperationBase<T>, AsyncOperationStatus). An operation is an
// IEnumerator, so a coroutine can yield it and resumes once it is done; Completed handlers run when it completes, or at
// once when added to an operation that is already done.
using System;
using System.Collections;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed
    }

    public interface IAsyncOperation<TObject> : IEnumerator
    {
        object Key { get; }
        AsyncOperationStatus Status { get; }
        bool IsDone { get; }
        TObject Result { get; }
        Exception OperationException { get; }
        event Action<IAsyncOperation<TObject>> Completed;
    }

    public class AsyncOperationBase<TObject> : IAsyncOperation<TObject>
    {
        protected TObject m_Result;
        protected AsyncOperationStatus m_Status = AsyncOperationStatus.None;
        protected Exception m_Error;

        private Action<IAsyncOperation<TObject>> m_Completed;

        public virtual object Key { get; set; }

        public AsyncOperationStatus Status
        {
            get { return m_Status; }
        }

        public bool IsDone
        {
            get { return m_Status != AsyncOperationStatus.None; }
        }

        public TObject Result
        {
            get { return m_Result; }
        }

        public Exception OperationException
        {
            get { return m_Error; }
        }

        public event Action<IAsyncOperation<TObject>> Completed
        {
            add
            {
                if (value == null) return;
                if (IsDone) value(this);
                else m_Completed += value;
            }
            remove { m_Completed -= value; }
        }

        /// <summary>Finishes the operation with its result, then runs the Completed handlers once.</summary>
        protected void Complete(TObject result, bool success, Exception error)
        {
            if (IsDone) return;
            m_Result = result;
            m_Error = error;
            m_Status = success ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;

            Action<IAsyncOperation<TObject>> handlers = m_Completed;
            m_Completed = null;
            if (handlers == null) return;
            foreach (Action<IAsyncOperation<TObject>> handler in handlers.GetInvocationList())
            {
                try
                {
                    handler(this);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        object IEnumerator.Current
        {
            get { return null; }
        }

        bool IEnumerator.MoveNext()
        {
            return !IsDone;
        }

        void IEnumerator.Reset() { }

        public override string ToString()
        {
            return GetType().Name + " key " + Key + ", status " + m_Status;
        }
    }
}
