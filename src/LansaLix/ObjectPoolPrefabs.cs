using System.Collections.Generic;
using UnityEngine;

namespace LansaLix
{
    /// <summary>
    /// A pool of copies of a prefab component, made under a parent transform. Pooled copies are
    /// inactive; Retrieve activates the copy it hands out and Release deactivates it again (the
    /// copy keeps whatever parent it was given meanwhile). maxCount limits how many copies can be
    /// out at once; 0 means no limit.
    /// </summary>
    public class ObjectPoolPrefabs<T> where T : Component
    {
        private readonly ObjectPool<T> _pool;
        private readonly uint _maxCount;

        public ObjectPoolPrefabs(T prefab, Transform parent, uint minCount = 1, uint growSize = 1, uint maxCount = 0)
        {
            _maxCount = maxCount;
            _pool = new ObjectPool<T>(() => {
                if (prefab == null) {
                    return null;
                }
                T instance = Object.Instantiate(prefab, parent);
                instance.gameObject.SetActive(false);
                return instance;
            }, minCount, growSize);
        }

        /// <summary>
        /// Every copy the pool owns, out or not.
        /// </summary>
        public List<T> toList => _pool.toList;

        public T Retrieve()
        {
            if (_maxCount > 0 && _pool.numInstancesInUse >= _maxCount) {
                return null;
            }
            T instance = _pool.Retrieve();
            if (instance != null) {
                instance.gameObject.SetActive(true);
            }
            return instance;
        }

        public bool Release(T instance)
        {
            if (!_pool.Release(instance)) {
                return false;
            }
            if (instance != null) {
                instance.gameObject.SetActive(false);
            }
            return true;
        }

        public void ReleaseAll()
        {
            foreach (T instance in _pool.toList) {
                // Copies destroyed from outside are skipped.
                if (instance != null) {
                    instance.gameObject.SetActive(false);
                }
            }
            _pool.ReleaseAll();
        }
    }
}
