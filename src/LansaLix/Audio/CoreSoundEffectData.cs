/*
 * Asset that lists sound cues. Each cue has clip variants, volume and pitch ranges, a loop flag
 * and tags, and HasCue looks a cue up by name.
 */
using System;
using UnityEngine;

namespace LansaLix.Audio
{
    [CreateAssetMenu(fileName = "Data", menuName = "LansaLix/SoundEffectData", order = 1)]
    public class CoreSoundEffectData : ScriptableObject
    {
        [Serializable]
        public class SoundCueDefinition
        {
            public string Name;
            /// <summary>
            /// One of these is picked at random each time the cue plays; an empty array makes
            /// PlaySfx log an error and return a default handle.
            /// </summary>
            public AudioClip[] Clips;

            public float VolumeMin;
            public float VolumeMax;
            public float PitchMin;
            public float PitchMax;

            public bool Loop;

            /// <summary>
            /// Tags let CoreAudioSystem start or stop every cue that shares a tag.
            /// </summary>
            public string[] Tags;
        }

        public SoundCueDefinition[] Sounds;

        /// <summary>
        /// Linear search by name that returns false when Sounds is null.
        /// </summary>
        public bool HasCue(string cueName)
        {
            if (Sounds == null)
            {
                return false;
            }

            foreach (SoundCueDefinition definition in Sounds)
            {
                if (definition.Name == cueName)
                {
                    return true;
                }
            }
            
            return false;
        }
    }
}
