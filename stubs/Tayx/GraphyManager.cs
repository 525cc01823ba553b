// Stand-in for the Graphy performance overlay (Tayx.Graphy, Tayx.Graphy.Utils): the GraphyManager
// singleton and the module preset it is set to. It draws nothing; it holds the state the game sets.
using UnityEngine;

namespace Tayx.Graphy.Utils
{
    /// <summary>
    /// A component singleton: the first instance in the scene, or a new one on its own GameObject.
    /// </summary>
    public class G_Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<T>();
                    if (_instance == null)
                    {
                        _instance = new GameObject(typeof(T).Name).AddComponent<T>();
                    }
                }
                return _instance;
            }
        }

        protected virtual void Awake()
        {
            if (_instance == null)
            {
                _instance = this as T;
            }
        }

        protected virtual void OnDestroy()
        {
            if (_instance == this)
            {
                _instance = null;
            }
        }
    }
}

namespace Tayx.Graphy
{
    using Tayx.Graphy.Utils;

    public class GraphyManager : G_Singleton<GraphyManager>
    {
        public enum ModulePreset
        {
            FPS_BASIC,
            FPS_TEXT,
            FPS_FULL,
            FPS_TEXT_RAM_TEXT,
            FPS_FULL_RAM_TEXT,
            FPS_FULL_RAM_FULL,
            FPS_TEXT_RAM_TEXT_AUDIO_TEXT,
            FPS_FULL_RAM_TEXT_AUDIO_TEXT,
            FPS_FULL_RAM_FULL_AUDIO_TEXT,
            FPS_FULL_RAM_FULL_AUDIO_FULL,
            FPS_FULL_RAM_FULL_AUDIO_FULL_ADVANCED_FULL,
            FPS_BASIC_ADVANCED_FULL
        }

        public AudioListener AudioListener { get; set; }

        public ModulePreset CurrentPreset { get; private set; } = ModulePreset.FPS_BASIC;

        public bool IsEnabled { get; private set; } = true;

        public void SetPreset(ModulePreset modulePreset)
        {
            CurrentPreset = modulePreset;
        }

        public void Enable()
        {
            IsEnabled = true;
        }

        public void Disable()
        {
            IsEnabled = false;
        }
    }
}
