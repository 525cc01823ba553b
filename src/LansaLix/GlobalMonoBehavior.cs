using System;
using UnityEngine;

namespace LansaLix
{
    /// Use this when not having a reference to an existing MonoBehavior
    /// GameObject will persist across scene
    /// Limited to 1 instance
    public static class GlobalMonoBehavior
    {
        private static GameObject _gameObject;

        private static GlobalMonoBehaviorInst _monoBehavior;

        /// <summary>
        /// Created on first access. Unity's == treats a destroyed component as null, so a destroyed
        /// instance is rebuilt on the next access.
        /// </summary>
        public static MonoBehaviour Inst
        {
            get
            {
                if (_monoBehavior == null)
                {
                    _gameObject = new GameObject("GlobalMonoBehaviorInst");
                    _monoBehavior = _gameObject.AddComponent<GlobalMonoBehaviorInst>();
                    // Keeps the object, and any coroutines it runs, alive across scene loads.
                    UnityEngine.Object.DontDestroyOnLoad(_gameObject);
                }

                return _monoBehavior;
            }
        }

        public class GlobalMonoBehaviorInst : MonoBehaviour
        {

        }
    }
}
