/*
 * Asset that holds the mixers, groups, mute snapshot and data references that CoreAudioSystem
 * reads; it can be created from the asset menu.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace LansaLix.Audio
{
    [CreateAssetMenu(fileName = "Data", menuName = "LansaLix/AudioSystemData", order = 1)]
    public class CoreAudioSystemData : ScriptableObject
    {
        public AudioMixer MainMixer;
        public AudioMixerGroup MainSfxMixerGroup;
        public AudioMixerGroup MainMusicMixerGroup;

        /// <summary>
        /// The music mixer must contain snapshots named "Track1" and "Track2"; CoreAudioSystem
        /// looks them up by name to crossfade its two slots.
        /// </summary>
        public AudioMixer MusicMixer;
        public AudioMixerGroup MusicMixGroupOne;
        public AudioMixerGroup MusicMixGroupTwo;
        public AudioMixerSnapshot MusicMixMuteSnapshot;

        public CoreSoundEffectData GlobalSoundEffectData;

        public CoreMusicData MusicDefData;
    }
}
