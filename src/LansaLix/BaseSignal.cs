using System;
using System.Collections.Generic;

namespace LansaLix
{
    /// <summary>
    /// Listener list of a signal. Adding and removing replace the array (copy on write), so a
    /// dispatch walks the array it started with while listeners come and go; an entry removed
    /// during a dispatch is flagged and skipped by that dispatch.
    /// </summary>
    internal sealed class SignalListenerList
    {
        internal sealed class Entry
        {
            internal readonly Delegate callback;
            internal readonly bool once;
            internal bool removed;

            internal Entry(Delegate callback, bool once)
            {
                this.callback = callback;
                this.once = once;
            }
        }

        private static readonly Entry[] NoEntries = new Entry[0];

        private Entry[] _entries = NoEntries;

        internal Entry[] Current => _entries;

        internal int Count => _entries.Length;

        /// <summary>
        /// A callback already listening is not added twice.
        /// </summary>
        internal bool Add(Delegate callback, bool once)
        {
            if (callback == null || IndexOf(callback) >= 0)
            {
                return false;
            }

            var entries = new Entry[_entries.Length + 1];
            Array.Copy(_entries, entries, _entries.Length);
            entries[_entries.Length] = new Entry(callback, once);
            _entries = entries;
            return true;
        }

        internal bool Remove(Delegate callback)
        {
            if (callback == null)
            {
                return false;
            }

            int index = IndexOf(callback);
            if (index < 0)
            {
                return false;
            }

            RemoveAt(index);
            return true;
        }

        internal void Remove(Entry entry)
        {
            int index = Array.IndexOf(_entries, entry);
            if (index >= 0)
            {
                RemoveAt(index);
            }
        }

        internal void Clear()
        {
            foreach (var entry in _entries)
            {
                entry.removed = true;
            }
            _entries = NoEntries;
        }

        internal void CopyFrom(SignalListenerList other)
        {
            Clear();
            var entries = new Entry[other._entries.Length];
            for (int i = 0; i < entries.Length; ++i)
            {
                entries[i] = new Entry(other._entries[i].callback, other._entries[i].once);
            }
            _entries = entries;
        }

        internal Delegate Combined()
        {
            Delegate combined = null;
            foreach (var entry in _entries)
            {
                combined = Delegate.Combine(combined, entry.callback);
            }
            return combined;
        }

        /// <summary>
        /// Replaces every listener with the methods of the given delegate; each must be a T.
        /// </summary>
        internal void SetFrom<T>(Delegate value) where T : Delegate
        {
            Clear();
            if (value == null)
            {
                return;
            }

            foreach (var single in value.GetInvocationList())
            {
                if (!(single is T))
                {
                    throw new ArgumentException($"Signal listener must be {typeof(T)}, got {single.GetType()}");
                }
                Add(single, false);
            }
        }

        /// <summary>
        /// Called just before a listener is invoked: a one-time listener leaves the list first, so
        /// a dispatch started from inside it does not call it again.
        /// </summary>
        internal bool BeginCall(Entry entry)
        {
            if (entry.removed)
            {
                return false;
            }
            if (entry.once)
            {
                Remove(entry);
            }
            return true;
        }

        private int IndexOf(Delegate callback)
        {
            for (int i = 0; i < _entries.Length; ++i)
            {
                if (_entries[i].callback.Equals(callback))
                {
                    return i;
                }
            }
            return -1;
        }

        private void RemoveAt(int index)
        {
            _entries[index].removed = true;
            if (_entries.Length == 1)
            {
                _entries = NoEntries;
                return;
            }

            var entries = new Entry[_entries.Length - 1];
            Array.Copy(_entries, 0, entries, 0, index);
            Array.Copy(_entries, index + 1, entries, index, _entries.Length - index - 1);
            _entries = entries;
        }
    }

    /// <summary>
    /// What every signal shares: its typed listeners, and the untyped listeners of IBaseSignal that
    /// receive the signal and the argument array.
    /// </summary>
    public abstract class BaseSignal : IBaseSignal, ISignal
    {
        internal readonly SignalListenerList _listeners = new SignalListenerList();
        internal readonly SignalListenerList _baseListeners = new SignalListenerList();

        public abstract Delegate listener { get; set; }

        public abstract List<Type> GetTypes();

        /// <summary>
        /// Dispatches with the arguments in an array; their number and types must match GetTypes.
        /// </summary>
        public abstract void Dispatch(object[] args);

        public void AddListener(Action<IBaseSignal, object[]> callback)
        {
            _baseListeners.Add(callback, false);
        }

        public void AddOnce(Action<IBaseSignal, object[]> callback)
        {
            _baseListeners.Add(callback, true);
        }

        public void RemoveListener(Action<IBaseSignal, object[]> callback)
        {
            _baseListeners.Remove(callback);
        }

        public void RemoveAllListeners()
        {
            _listeners.Clear();
            _baseListeners.Clear();
        }

        protected void DispatchToBaseListeners(object[] args)
        {
            if (_baseListeners.Count == 0)
            {
                return;
            }

            var entries = _baseListeners.Current;
            for (int i = 0; i < entries.Length; ++i)
            {
                if (_baseListeners.BeginCall(entries[i]))
                {
                    ((Action<IBaseSignal, object[]>)entries[i].callback)(this, args);
                }
            }
        }

        protected void CopyListenersFrom(BaseSignal other)
        {
            _listeners.CopyFrom(other._listeners);
            _baseListeners.CopyFrom(other._baseListeners);
        }

        protected static T Arg<T>(object[] args, int index)
        {
            object value = args[index];
            if (value == null)
            {
                return default(T);
            }
            if (!(value is T))
            {
                throw new ArgumentException($"Signal argument {index} must be {typeof(T)}, got {value.GetType()}");
            }
            return (T)value;
        }

        protected static void CheckArgCount(object[] args, int count)
        {
            int given = args?.Length ?? 0;
            if (given != count)
            {
                throw new ArgumentException($"Signal takes {count} arguments, {given} given");
            }
        }
    }
}
