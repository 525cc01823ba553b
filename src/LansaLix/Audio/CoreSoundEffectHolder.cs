/*
 * Component that holds a sound effect data asset set in the inspector, so that cues from it can be
 * passed to the PlaySfx overload that takes data.
 */
using UnityEngine;

namespace LansaLix.Audio
{
    public class CoreSoundEffectHolder : MonoBehaviour
    {
        [SerializeField]
        public CoreSoundEffectData SoundEffectData;
    }
}
