using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace LansaLix
{
    /// <summary>
    /// A pool of whole prefab GameObjects made under a parent transform. Pooled objects are
    /// inactive; Retrieve activates the object it hands out and Release deactivates it. With
    /// includePrefabInPool the given object itself (a template already in the scene) serves as the
    /// pool's first object. onInstantiate runs once for every object the pool takes in.
    /// </summary>
    public class ObjectPoolWholePrefabs
    {
        private readonly ObjectPool<GameObject> _pool;
        private readonly GameObject _prefab;
        private readonly bool _includePrefabInPool;

        public ObjectPoolWholePrefabs(GameObject prefab, Transform parent, uint minCount, uint growSize, bool includePrefabInPool, Action<GameObject> onInstantiate = null)
        {
            _prefab = prefab;
            _includePrefabInPool = includePrefabInPool;
            bool prefabTaken = false;

            _pool = new ObjectPool<GameObject>(() => {
                if (prefab == null) {
                    return null;
                }

                GameObject instance;
                if (includePrefabInPool && !prefabTaken) {
                    prefabTaken = true;
                    instance = prefab;
                }
                else {
                    instance = Object.Instantiate(prefab, parent);
                }
                instance.SetActive(false);
                onInstantiate?.Invoke(instance);
                return instance;
            }, minCount, growSize);
        }

        public List<GameObject> toList => _pool.toList;

        public int numInstancesInUse => _pool.numInstancesInUse;

        public bool Contains(GameObject instance)
        {
            return _pool.Contains(instance);
        }

        public GameObject Retrieve()
        {
            GameObject instance = _pool.Retrieve();
            if (instance != null) {
                instance.SetActive(true);
            }
            return instance;
        }

        public bool Release(GameObject instance)
        {
            if (!_pool.Release(instance)) {
                return false;
            }
            if (instance != null) {
                instance.SetActive(false);
            }
            return true;
        }

        /// <summary>
        /// Passes every object to onDestroy, then destroys the copies the pool made (the included
        /// template object is left to its owner).
        /// </summary>
        public void DestroyAll(Action<GameObject> onDestroy = null)
        {
            _pool.DestroyAll(instance => {
                onDestroy?.Invoke(instance);
                if (instance != null && !(_includePrefabInPool && ReferenceEquals(instance, _prefab))) {
                    Object.Destroy(instance);
                }
            });
        }
    }
}
