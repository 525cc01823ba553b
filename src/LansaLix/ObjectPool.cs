using System;
using System.Collections.Generic;

namespace LansaLix
{
    /// <summary>
    /// A pool of reusable instances made by a factory. minCount instances are made up front; when
    /// every instance is in use, Retrieve makes growSize more, or returns null when growSize is 0.
    /// Instances are never removed from toList by Release: it lists every instance the pool owns,
    /// in the order they were made, so callers may release while walking it.
    /// </summary>
    public class ObjectPool<T> where T : class
    {
        private readonly Func<T> _factory;
        private readonly uint _growSize;

        private readonly List<T> _instances = new List<T>();
        private readonly List<bool> _inUse = new List<bool>();
        private readonly Dictionary<T, int> _indexOf = new Dictionary<T, int>(ReferenceEqualityComparer.Instance);
        private int _numInUse;

        public ObjectPool(Func<T> factory, uint minCount, uint growSize)
        {
            _factory = factory;
            _growSize = growSize;
            Grow(minCount);
        }

        /// <summary>
        /// Every instance the pool owns, in use or not.
        /// </summary>
        public List<T> toList => _instances;

        /// <summary>
        /// Number of instances the pool owns.
        /// </summary>
        public int size => _instances.Count;

        public int numInstancesInUse => _numInUse;

        /// <summary>
        /// True when Retrieve can hand out an instance: one is free, or the pool can grow.
        /// </summary>
        public bool hasAvailableInstances => _numInUse < _instances.Count || _growSize > 0;

        /// <summary>
        /// Hands out a free instance (the earliest made), growing the pool when none is free.
        /// Returns null when the pool is exhausted and cannot grow.
        /// </summary>
        public T Retrieve()
        {
            if (_numInUse >= _instances.Count && Reserve() == 0) {
                return null;
            }

            for (int i = 0; i < _instances.Count; ++i) {
                if (!_inUse[i]) {
                    _inUse[i] = true;
                    ++_numInUse;
                    return _instances[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns an instance to the pool. False when the pool does not own it or it is already
        /// free.
        /// </summary>
        public bool Release(T instance)
        {
            if (instance == null || !_indexOf.TryGetValue(instance, out int index) || !_inUse[index]) {
                return false;
            }
            _inUse[index] = false;
            --_numInUse;
            return true;
        }

        public void ReleaseAll()
        {
            for (int i = 0; i < _instances.Count; ++i) {
                _inUse[i] = false;
            }
            _numInUse = 0;
        }

        /// <summary>
        /// Grows the pool by its grow size; returns how many instances were added.
        /// </summary>
        public int Reserve()
        {
            return Grow(_growSize);
        }

        public bool Contains(T instance)
        {
            return instance != null && _indexOf.ContainsKey(instance);
        }

        /// <summary>
        /// Drops every instance, in use or not, passing each to destroyAction (which destroys it,
        /// where needed). The pool is empty afterwards and grows again on demand.
        /// </summary>
        public void DestroyAll(Action<T> destroyAction = null)
        {
            foreach (T instance in _instances) {
                destroyAction?.Invoke(instance);
            }
            _instances.Clear();
            _inUse.Clear();
            _indexOf.Clear();
            _numInUse = 0;
        }

        /// <summary>
        /// Makes count instances; an instance the factory fails to make (null) is skipped.
        /// </summary>
        private int Grow(uint count)
        {
            int added = 0;
            for (uint i = 0; i < count; ++i) {
                T instance = _factory != null ? _factory() : null;
                if (instance == null || _indexOf.ContainsKey(instance)) {
                    continue;
                }
                _indexOf.Add(instance, _instances.Count);
                _instances.Add(instance);
                _inUse.Add(false);
                ++added;
            }
            return added;
        }
    }
}
