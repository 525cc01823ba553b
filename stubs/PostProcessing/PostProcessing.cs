// Stand-in for Unity's post-processing package (UnityEngine.Rendering.PostProcessing): volumes, profiles and effect
// settings as inert holders. A profile keeps its effect settings; TryGetSettings finds one by type. Nothing is rendered.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
    [Serializable]
    public abstract class ParameterOverride
    {
        public bool overrideState;
    }

    [Serializable]
    public class ParameterOverride<T> : ParameterOverride
    {
        public T value;

        public static implicit operator T(ParameterOverride<T> prop)
        {
            return prop.value;
        }
    }

    [Serializable]
    public sealed class BoolParameter : ParameterOverride<bool>
    {
    }

    [Serializable]
    public class PostProcessEffectSettings : ScriptableObject
    {
        /// <summary>False while the effect is switched off in the volume's inspector.</summary>
        public bool active = true;

        /// <summary>Whether the effect is on.</summary>
        public BoolParameter enabled = new BoolParameter { value = false, overrideState = true };
    }

    [Serializable]
    public sealed class Bloom : PostProcessEffectSettings
    {
        public BoolParameter fastMode = new BoolParameter { value = false };
    }

    [Serializable]
    public sealed class AmbientOcclusion : PostProcessEffectSettings
    {
    }

    [Serializable]
    public sealed class MotionBlur : PostProcessEffectSettings
    {
    }

    public sealed class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        /// <summary>The first settings of type T in the profile; false (and null) when it has none.</summary>
        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            outSetting = null;
            foreach (PostProcessEffectSettings setting in settings)
            {
                T found = setting as T;
                if (found != null)
                {
                    outSetting = found;
                    return true;
                }
            }
            return false;
        }
    }

    public sealed class PostProcessVolume : MonoBehaviour
    {
        /// <summary>The profile asset, shared by every volume that uses it.</summary>
        public PostProcessProfile sharedProfile;

        public bool isGlobal = false;

        public float weight = 1f;

        private PostProcessProfile m_InternalProfile;

        /// <summary>This volume's own copy of the shared profile (made on first read), so changes stay local.</summary>
        public PostProcessProfile profile
        {
            get
            {
                if (m_InternalProfile == null)
                {
                    m_InternalProfile = ScriptableObject.CreateInstance<PostProcessProfile>();
                    if (sharedProfile != null)
                    {
                        foreach (PostProcessEffectSettings setting in sharedProfile.settings)
                        {
                            if (setting != null) m_InternalProfile.settings.Add(Instantiate(setting));
                        }
                    }
                }
                return m_InternalProfile;
            }
            set { m_InternalProfile = value; }
        }
    }
}
