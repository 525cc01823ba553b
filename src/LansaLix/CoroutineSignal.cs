using System;
using System.Collections;

namespace LansaLix
{
    /// <summary>
    /// A signal whose listeners are coroutines. Invoke returns one coroutine that runs the
    /// listeners one after the other, each to its end, in the order they were added.
    /// </summary>
    public class CoroutineSignal : ISignal
    {
        public delegate IEnumerator SignalCallback();

        private readonly SignalListenerList _listeners = new SignalListenerList();

        public Delegate listener
        {
            get { return _listeners.Combined(); }
            set { _listeners.SetFrom<SignalCallback>(value); }
        }

        public void AddListener(SignalCallback callback)
        {
            _listeners.Add(callback, false);
        }

        public void AddOnce(SignalCallback callback)
        {
            _listeners.Add(callback, true);
        }

        public void RemoveAllListeners()
        {
            _listeners.Clear();
        }

        /// <summary>
        /// The listeners are those present when Invoke is called; one removed before its turn
        /// comes is skipped.
        /// </summary>
        public IEnumerator Invoke()
        {
            var entries = _listeners.Current;
            for (int i = 0; i < entries.Length; ++i)
            {
                if (_listeners.BeginCall(entries[i]))
                {
                    IEnumerator routine = ((SignalCallback)entries[i].callback)();
                    if (routine != null)
                    {
                        yield return routine;
                    }
                }
            }
        }

        public CoroutineSignal Clone()
        {
            var clone = new CoroutineSignal();
            clone._listeners.CopyFrom(_listeners);
            return clone;
        }
    }

    /// <summary>
    /// A coroutine signal with one argument, handed to every listener.
    /// </summary>
    public class CoroutineSignal<T> : ISignal
    {
        public delegate IEnumerator SignalCallback(T arg);

        private readonly SignalListenerList _listeners = new SignalListenerList();

        public Delegate listener
        {
            get { return _listeners.Combined(); }
            set { _listeners.SetFrom<SignalCallback>(value); }
        }

        public void AddListener(SignalCallback callback)
        {
            _listeners.Add(callback, false);
        }

        public void AddOnce(SignalCallback callback)
        {
            _listeners.Add(callback, true);
        }

        public void RemoveAllListeners()
        {
            _listeners.Clear();
        }

        public IEnumerator Invoke(T arg)
        {
            var entries = _listeners.Current;
            for (int i = 0; i < entries.Length; ++i)
            {
                if (_listeners.BeginCall(entries[i]))
                {
                    IEnumerator routine = ((SignalCallback)entries[i].callback)(arg);
                    if (routine != null)
                    {
                        yield return routine;
                    }
                }
            }
        }

        public CoroutineSignal<T> Clone()
        {
            var clone = new CoroutineSignal<T>();
            clone._listeners.CopyFrom(_listeners);
            return clone;
        }
    }
}
