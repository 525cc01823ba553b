/*
 * Asset that defines music tracks. Each track has its own mixer, clips that play together in sync,
 * each sent to a chosen group, and named snapshots that CoreAudioSystem can switch between while
 * the track plays.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Serialization;

namespace LansaLix.Audio
{
    [CreateAssetMenu(fileName = "Data", menuName = "LansaLix/MusicData", order = 1)]
    public class CoreMusicData : ScriptableObject
    {
        [Serializable]
        public class MusicClipDefinition
        {
            public AudioClip Clip;
            public AudioMixerGroup MixerGroup;
        }

        [Serializable]
        public class MusicSnapshotDefinition
        {
            public string Name;
            public AudioMixerSnapshot Snapshot;
            public float TransitionTimeSeconds;
        }

        [Serializable]
        public class MusicDefinition
        {
            public string Name;
            public AudioMixer Mixer;

            public MusicClipDefinition[] Clips;
            /// <summary>
            /// The first entry is applied at once when the track starts; later entries are chosen
            /// by name through TransitionToSnapshot.
            /// </summary>
            public MusicSnapshotDefinition[] Snapshots;
        }

        /// <summary>
        /// Searched by Name when a track is requested; the first match wins.
        /// </summary>
        public MusicDefinition[] Tracks;
    }
}
