/*
 * Plays pooled sound effects and crossfaded multi-clip music through Unity audio mixers, driven by
 * the data assets in CoreAudioSystemData. Awake builds three AudioSource pools and reads the
 * mixer's starting volume parameters, so it must run before any play call. PlaySfx takes a source
 * from a pool by priority and records it under a new handle and its tags. Update returns finished
 * sources to their pools and drops dead handles from the tag lists. Music alternates between two
 * slots: PlayMusicInternal starts the new slot, crossfades through the mixer snapshots, then
 * releases the old slot, and Update starts a queued track once a slot frees up.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix.Logging;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Scripting;
using UnityEngine.Serialization;

namespace LansaLix.Audio
{
    public class CoreAudioSystem : MonoBehaviour
    {
        [SerializeField]
        private CoreAudioSystemData AudioSystemData;

        /// <summary>
        /// Starts at 1 and only counts up, so no issued handle equals the default handle that every
        /// failure path returns.
        /// </summary>
        private int _currentAudioHandle = 1;

        private const int SFX_AUDIOSOURCE_POOL_NORMAL_SIZE = 20;
        private const int SFX_AUDIOSOURCE_POOL_MUSTPLAY_SIZE = 2;

        private ObjectPool<AudioSource> _sfxAudioSourcePoolNormalPriority;
        private ObjectPool<AudioSource> _sfxAudioSourcePoolMustPlayPriority;
        /// <summary>
        /// Holds every sound effect that is still live, keyed by handle; Update removes entries
        /// once their source stops playing.
        /// </summary>
        private readonly Dictionary<AudioHandle, SoundEffectStateInternal> _audioSfxHandleMap = new(50);
        /// <summary>
        /// Maps each tag to the handles started under it, so StopAllSfxByTag can stop a group;
        /// Update prunes handles that are no longer in the handle map.
        /// </summary>
        private readonly Dictionary<string, List<AudioHandle>> _audioSfxActiveTagMap = new(10);
        /// <summary>
        /// Scratch list reused by Update for several passes; it is cleared after each pass so
        /// earlier entries are not carried into the next one.
        /// </summary>
        private readonly List<AudioHandle> _sfxCompletedHandlesToRemove = new(10);

        private const int MUSIC_AUDIOSOURCE_POOL_SIZE = 8;
        private const int MUSIC_MAX_MIX_TRACKS = 2;
        private ObjectPool<AudioSource> _musicAudioSourcePool;
        /// <summary>
        /// One state per music slot, two in all to match MUSIC_MAX_MIX_TRACKS; PlayMusicInternal
        /// fills them in turn.
        /// </summary>
        private readonly MusicStateInternal[] _musicState = new[] { new MusicStateInternal(), new MusicStateInternal() };

        /// <summary>
        /// Slot the next track will use; the slot holding the current track is the other one (see
        /// GetCurrentTrack).
        /// </summary>
        private int _musicNextTrackSlot = 0;
        /// <summary>
        /// Track that was requested while both slots were busy; only the latest request is kept,
        /// and Update plays it once a slot is open.
        /// </summary>
        private CoreMusicData.MusicDefinition _queuedMusicTrack = null;
        private Coroutine _musicTransitionCoroutine;
        private Coroutine _musicStopAllCoroutine;

        /// <summary>
        /// A cue from the same data that fires again within this many unscaled seconds of an
        /// earlier live play is dropped.
        /// </summary>
        private const float MINIMUM_TRIGGER_SEPARATION_TIME_SECONDS = 0.02f;

        /// <summary>
        /// Exposed mixer parameter values read in Awake; the volume setters offset their decibel
        /// result by these.
        /// </summary>
        private float _initialSfxAttenuation;
        private float _initialMusicAttenuation;

        //
        // SFX
        //

        public AudioHandle PlaySfx(string cueName, AudioSfxPriority priority = AudioSfxPriority.Normal)
        {
            // Uses the global sound effect asset; the overload below takes a specific asset, such
            // as one held by a CoreSoundEffectHolder.
            return PlaySfx(cueName, AudioSystemData.GlobalSoundEffectData, priority);
        }

        public AudioHandle PlaySfx(string cueName, CoreSoundEffectData soundData, AudioSfxPriority priority = AudioSfxPriority.Normal)
        {
            if (soundData == null)
            {
                Log.Warning(LogGroups.Audio, "Attempted to play cue " + cueName + " with null soundData. Fail.");
                return default;
            }

            CoreSoundEffectData.SoundCueDefinition soundDefinition = GetSoundDefinition(cueName, soundData);
            if (soundDefinition == null)
            {
                return default;
            }

            if (soundDefinition.Clips == null || soundDefinition.Clips.Length == 0)
            {
                Log.Error(LogGroups.Audio, "Played audio cue " + cueName + " with no AudioClips defined. No audio will be heard.");
                return default;
            }

            // Combines the cue name and the data asset, so cues with the same name in different
            // assets are not treated as repeats.
            int cueHash = cueName.GetHashCode() + soundData.GetHashCode();

            // Checks the live handles for the same cue: one played 0.01 s ago blocks this call,
            // while one played 0.03 s ago does not.
            foreach (KeyValuePair<AudioHandle, SoundEffectStateInternal> pair in _audioSfxHandleMap)
            {
                if (pair.Value.CueHash == cueHash && Time.unscaledTime - pair.Value.TimePlayed < MINIMUM_TRIGGER_SEPARATION_TIME_SECONDS)
                {
                    return default;
                }
            }

            AudioSource playingSource = null;
            if (priority == AudioSfxPriority.Normal)
            {
                playingSource = _sfxAudioSourcePoolNormalPriority.Retrieve();
                if (playingSource == null)
                {
                    return default;
                }
            }
            else if (priority == AudioSfxPriority.MustPlay)
            {
                playingSource = _sfxAudioSourcePoolMustPlayPriority.Retrieve();
                if (playingSource == null)
                {
                    // Starts below any real ratio so that the first source with a clip always
                    // becomes the candidate.
                    float maxPlayedRatio = -1;
                    AudioSource bestCandidate = null;
                    foreach (AudioSource source in _sfxAudioSourcePoolMustPlayPriority.toList)
                    {
                        if (source.clip == null)
                        {
                            continue;
                        }

                        // Fraction of the clip already played; 1.5 s into a 2 s clip gives 0.75,
                        // which beats 0.2 s into a 1 s clip (0.2), so the sound closest to its end
                        // is stolen.
                        float currentRatio = source.time / source.clip.length;
                        if (currentRatio > maxPlayedRatio)
                        {
                            bestCandidate = source;
                            maxPlayedRatio = currentRatio;
                        }
                    }

                    if (bestCandidate != null)
                    {
                        bestCandidate.Stop();
                        // Drops the stolen source's handle so Update will not release that source
                        // a second time; the loop breaks at once after Remove because the
                        // dictionary is being enumerated.
                        foreach (KeyValuePair<AudioHandle, SoundEffectStateInternal> pair in _audioSfxHandleMap)
                        {
                            if (pair.Value.AudioSource == bestCandidate)
                            {
                                _audioSfxHandleMap.Remove(pair.Key);
                                break;
                            }
                        }
                        _sfxAudioSourcePoolMustPlayPriority.Release(bestCandidate);
                        // Releasing and then retrieving hands the stolen source back for the new
                        // cue.
                        playingSource = _sfxAudioSourcePoolMustPlayPriority.Retrieve();
                    }
                }
            }

            if (playingSource == null)
            {
                Log.Error(LogGroups.Audio, "Unable to find a valid audiosource. Cue " + cueName + " will not play.");
                return default;
            }

            // Picks one clip variant at random, then randomizes volume and pitch between each
            // cue's min and max values.
            playingSource.clip = soundDefinition.Clips[RandomManager.Range(0, soundDefinition.Clips.Length, RngId.NonDeterministic)];
            playingSource.volume = RandomManager.Range(soundDefinition.VolumeMin, soundDefinition.VolumeMax, RngId.NonDeterministic);
            playingSource.pitch = RandomManager.Range(soundDefinition.PitchMin, soundDefinition.PitchMax, RngId.NonDeterministic);
            playingSource.loop = soundDefinition.Loop;
            playingSource.Play();

            // The handle is taken before the counter is incremented, so the first call returns 1
            // and the next returns 2.
            AudioHandle newHandle = new AudioHandle { Handle = _currentAudioHandle++ };
            _audioSfxHandleMap.Add(newHandle, new SoundEffectStateInternal
            {
                AudioSource = playingSource,
                CueHash = cueHash,
                TimePlayed = Time.unscaledTime,
                Priority = priority
            });

            // Registers the new handle under each of the cue's tags, creating a tag's list the
            // first time that tag is seen.
            string[] associatedTags = soundDefinition.Tags;
            for (int i = 0; i < associatedTags.Length; i++)
            {
                string tag = associatedTags[i];
                if (!_audioSfxActiveTagMap.ContainsKey(tag))
                {
                    _audioSfxActiveTagMap.Add(tag, new());
                }

                _audioSfxActiveTagMap[tag].Add(newHandle);
            }

            return newHandle;
        }

        public void SetSfxVolume(AudioHandle handle, float volumeZeroToOne)
        {
            if (_audioSfxHandleMap.TryGetValue(handle, out SoundEffectStateInternal soundState))
            {
                soundState.AudioSource.volume = Mathf.Clamp01(volumeZeroToOne);
            }
        }

        public void StopSfx(AudioHandle handle, float stopTimeSeconds = 0.1f)
        {
            if (_audioSfxHandleMap.TryGetValue(handle, out SoundEffectStateInternal source))
            {
                // A stop time of zero stops at once; any other value fades out first. Either way,
                // Update releases the source once it is no longer playing.
                if (Mathf.Approximately(stopTimeSeconds, 0f))
                {
                    source.AudioSource.Stop();
                    return;
                }

                StartCoroutine(StopSfxInternal(source.AudioSource, stopTimeSeconds));
            }
        }

        public void PlayAllSfxByTag(string tagName)
        {
            if (AudioSystemData.GlobalSoundEffectData == null)
            {
                return;
            }

            // Collects every global cue that carries the tag; the inner break keeps a cue from
            // being added twice if it repeats the tag.
            List<CoreSoundEffectData.SoundCueDefinition> effects = new(10);
            foreach (CoreSoundEffectData.SoundCueDefinition definition in AudioSystemData.GlobalSoundEffectData.Sounds)
            {
                foreach (string tag in definition.Tags)
                {
                    if (tag == tagName)
                    {
                        effects.Add(definition);
                        break;
                    }
                }
            }

            if (effects.Count == 0)
            {
                return;
            }

            if (!_audioSfxActiveTagMap.ContainsKey(tagName))
            {
                _audioSfxActiveTagMap.Add(tagName, new());
            }

            foreach (CoreSoundEffectData.SoundCueDefinition definition in effects)
            {
                _audioSfxActiveTagMap[tagName].Add(PlaySfx(definition.Name));
            }
        }

        public void StopAllSfxByTag(string tagName, float stopTimeSeconds = 0.1f)
        {
            // Unknown tags are ignored; after stopping, the whole tag entry is removed, so a later
            // call for that tag does nothing until new sounds register it.
            if (!_audioSfxActiveTagMap.ContainsKey(tagName))
            {
                return;
            }

            foreach (AudioHandle handle in _audioSfxActiveTagMap[tagName])
            {
                StopSfx(handle, stopTimeSeconds);
            }

            _audioSfxActiveTagMap.Remove(tagName);
        }

        public void SetSfxVolume(float volumeZeroToOne)
        {
            // Writes the exposed "SfxVolume" mixer parameter; see VolumeToDecibelAttenuation for
            // the mapping.
            AudioSystemData.MainMixer.SetFloat("SfxVolume", VolumeToDecibelAttenuation(volumeZeroToOne, _initialSfxAttenuation));
        }

        //
        // MUSIC
        //

        public void PlayMusic(string trackName, float crossfadeTimeSeconds = 0.25f)
        {
            // Compares against the most recently started slot, so asking again for the current
            // track does not restart it.
            if (GetCurrentTrack().MusicDefinition?.Name == trackName)
            {
                Log.Debug(LogGroups.Audio, "Skipping request to play " + trackName + " because it is already playing.");
                return;
            }

            if (AudioSystemData.MusicDefData == null)
            {
                return;
            }

            foreach (CoreMusicData.MusicDefinition musicDefinition in AudioSystemData.MusicDefData.Tracks)
            {
                if (musicDefinition.Name == trackName)
                {
                    // Both slots are still playing during a crossfade, so a request in that window
                    // is queued instead of started.
                    if (!IsMusicSlotOpen()) // all channels are busy
                    {
                        _queuedMusicTrack = musicDefinition;
                        return;
                    }

                    // A new track cancels a stop in progress, so the mute fade cannot stop the
                    // track that is starting.
                    if (_musicStopAllCoroutine != null)
                    {
                        StopCoroutine(_musicStopAllCoroutine);
                        _musicStopAllCoroutine = null;
                    }

                    _musicTransitionCoroutine = StartCoroutine(PlayMusicInternal(musicDefinition, crossfadeTimeSeconds));
                    return;
                }
            }
            
            Log.Warning(LogGroups.Audio, "Cannot play " + trackName + " because it doesn't exist in music data.");
        }

        public void StopMusic(float stopTimeSeconds = 0.25f)
        {
            // Repeated stop requests while one is running are ignored.
            if (_musicStopAllCoroutine != null)
            {
                return;
            }

            _musicStopAllCoroutine = StartCoroutine(CompletelyStopMusic(stopTimeSeconds));
        }

        public void TransitionToSnapshot(string snapshotNameForCurrentMusic)
        {
            MusicStateInternal currentTrack = GetCurrentTrack();
            // Only snapshots of the current track's definition can be chosen, and only while that
            // track is playing.
            if (!currentTrack.Playing || currentTrack.MusicDefinition == null)
            {
                Log.Warning(LogGroups.Audio, "Cannot transition to snapshot " + snapshotNameForCurrentMusic + " because no music is playing.");
                return;
            }

            foreach (CoreMusicData.MusicSnapshotDefinition snapshot in currentTrack.MusicDefinition.Snapshots)
            {
                if (snapshot.Name == snapshotNameForCurrentMusic)
                {
                    snapshot.Snapshot.TransitionTo(snapshot.TransitionTimeSeconds);
                    return;
                }
            }
            
            Log.Warning(LogGroups.Audio, "Cannot transition to snapshot " + snapshotNameForCurrentMusic + " because it doesn't exist.");
        }

        public void SetMusicVolume(float volumeZeroToOne)
        {
            AudioSystemData.MainMixer.SetFloat("MusicVolume", VolumeToDecibelAttenuation(volumeZeroToOne, _initialMusicAttenuation));
        }

        public void DebugFillListOfPlayingSfx(List<string> listToFill)
        {
        }
        
        private void Awake()
        {
            if (AudioSystemData == null)
            {
                Log.Error(LogGroups.Audio, "AudioSystemData is not assigned to core audio system. Critical failure.");
                return;
            }

            // Pools are created only when data is assigned; without them every later play call
            // would fail on a null pool.
            _sfxAudioSourcePoolNormalPriority = new ObjectPool<AudioSource>(SfxAudioSourceFactory, SFX_AUDIOSOURCE_POOL_NORMAL_SIZE, 0);
            _sfxAudioSourcePoolMustPlayPriority = new ObjectPool<AudioSource>(SfxAudioSourceFactory, SFX_AUDIOSOURCE_POOL_MUSTPLAY_SIZE, 0);

            _musicAudioSourcePool = new ObjectPool<AudioSource>(MusicAudioSourceFactory, MUSIC_AUDIOSOURCE_POOL_SIZE, 0);

            // Captures the mixer's starting volume values to use as the 0 dB reference for the
            // volume setters.
            AudioSystemData.MainMixer.GetFloat("SfxVolume", out _initialSfxAttenuation);
            AudioSystemData.MainMixer.GetFloat("MusicVolume", out _initialMusicAttenuation);
        }
        
        private void Update()
        {
            // Collects finished handles first, because the map cannot be changed while it is being
            // enumerated.
            foreach (KeyValuePair<AudioHandle, SoundEffectStateInternal> handleState in _audioSfxHandleMap)
            {
                if (!handleState.Value.AudioSource.isPlaying)
                {
                    _sfxCompletedHandlesToRemove.Add(handleState.Key);
                }
            }

            // Clears the clip before release, which also lets the MustPlay stealing loop skip idle
            // sources whose clip is null. Each source goes back to the pool that matches the
            // priority it was taken for.
            foreach (AudioHandle handle in _sfxCompletedHandlesToRemove)
            {
                _audioSfxHandleMap[handle].AudioSource.clip = null;

                if (_audioSfxHandleMap[handle].Priority == AudioSfxPriority.Normal)
                {
                    _sfxAudioSourcePoolNormalPriority.Release(_audioSfxHandleMap[handle].AudioSource);
                }
                else if (_audioSfxHandleMap[handle].Priority == AudioSfxPriority.MustPlay)
                {
                    _sfxAudioSourcePoolMustPlayPriority.Release(_audioSfxHandleMap[handle].AudioSource);
                }
                
                _audioSfxHandleMap.Remove(handle);
            }
            _sfxCompletedHandlesToRemove.Clear();

            // Removes tag entries whose handles no longer exist, using the scratch list so that no
            // list is changed while it is being enumerated.
            foreach (KeyValuePair<string, List<AudioHandle>> tagHandles in _audioSfxActiveTagMap)
            {
                foreach (AudioHandle tagHandle in tagHandles.Value)
                {
                    if (!_audioSfxHandleMap.ContainsKey(tagHandle))
                    {
                        _sfxCompletedHandlesToRemove.Add(tagHandle);
                    }
                }

                foreach (AudioHandle handle in _sfxCompletedHandlesToRemove)
                {
                    tagHandles.Value.Remove(handle);
                }

                _sfxCompletedHandlesToRemove.Clear();
            }

            // Clears the queue before calling PlayMusic, so that the call can queue the track
            // again if needed. The track then starts with a short 0.1 s crossfade.
            if (_queuedMusicTrack != null && IsMusicSlotOpen())
            {
                string trackName = _queuedMusicTrack.Name;
                _queuedMusicTrack = null;

                PlayMusic(trackName, 0.1f);
            }
        }

        private AudioSource SfxAudioSourceFactory()
        {
            // Each pooled source lives on its own child object under this component and sends its
            // output to the main SFX mixer group.
            GameObject gameObject = new GameObject("_sfx_audio_pool");
            gameObject.transform.parent = this.transform;

            AudioSource audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            audioSource.outputAudioMixerGroup = AudioSystemData.MainSfxMixerGroup;

            return audioSource;
        }

        /// <summary>
        /// No mixer group is set here; PlayMusicInternal assigns one for each clip, and
        /// StopMusicTrack clears it.
        /// </summary>
        private AudioSource MusicAudioSourceFactory()
        {
            GameObject gameObject = new GameObject("_music_audio_pool");
            gameObject.transform.parent = this.transform;

            AudioSource audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;

            return audioSource;
        }

        private CoreSoundEffectData.SoundCueDefinition GetSoundDefinition(string cueName, CoreSoundEffectData data)
        {
            foreach (CoreSoundEffectData.SoundCueDefinition definition in data.Sounds)
            {
                if (definition.Name == cueName)
                {
                    return definition;
                }
            }

            return null;
        }

        private IEnumerator StopSfxInternal(AudioSource audioSource, float stopTimeSeconds)
        {
            // Fades on scaled time. With a stop time of 0.1 s and 0.05 s left, the lerp factor is
            // 1 - 0.5 = 0.5, so the volume is at half its starting value.
            float stopTime = Time.time + stopTimeSeconds;
            float startVolume = audioSource.volume;
            while (stopTime > Time.time)
            {
                audioSource.volume = Mathf.Lerp(startVolume, 0.0f, 1.0f - ((stopTime - Time.time) / stopTimeSeconds));
                yield return false;
            }

            audioSource.Stop();
        }

        private IEnumerator PlayMusicInternal(CoreMusicData.MusicDefinition musicDefinitionToPlay, float crossfadeTimeSeconds)
        {
            // Read before the slot index moves, so this is the track that will be faded out and
            // stopped.
            MusicStateInternal previousTrack = GetCurrentTrack();

            int trackSlot = _musicNextTrackSlot;

            // Routes the track's own mixer into the group for its slot, so the "Track1"/"Track2"
            // snapshots can fade the slots against each other.
            musicDefinitionToPlay.Mixer.outputAudioMixerGroup = trackSlot == 0 ? AudioSystemData.MusicMixGroupOne : AudioSystemData.MusicMixGroupTwo;
            _musicState[trackSlot].Playing = true;
            _musicState[trackSlot].MusicDefinition = musicDefinitionToPlay;

            // Advances the slot index right away, so GetCurrentTrack reports the new track even
            // while its clips are still loading.
            _musicNextTrackSlot = (_musicNextTrackSlot + 1) % MUSIC_MAX_MIX_TRACKS;

            // Applies the track's first snapshot at once as its starting mix.
            if (musicDefinitionToPlay.Snapshots != null && musicDefinitionToPlay.Snapshots.Length > 0)
            {
                musicDefinitionToPlay.Snapshots[0].Snapshot.TransitionTo(0.0f);
            }

            foreach (CoreMusicData.MusicClipDefinition sound in musicDefinitionToPlay.Clips)
            {
                // Loads each clip's data and waits frame by frame until it is loaded, so all clips
                // start in sync in the next loop.
                sound.Clip.LoadAudioData();
                while (sound.Clip.loadState != AudioDataLoadState.Loaded)
                {
                    yield return false;
                }
            }

            foreach (CoreMusicData.MusicClipDefinition sound in musicDefinitionToPlay.Clips)
            {
                // Each clip takes its own pooled source; the music pool holds eight, which is
                // shared by both slots during a crossfade.
                AudioSource audioSource = _musicAudioSourcePool.Retrieve();
                if (audioSource == null)
                {
                    Log.Error(LogGroups.Audio, "Exhausted all music AudioSources. Failed to play " + musicDefinitionToPlay.Name + ".");
                    _musicTransitionCoroutine = null;
                    yield break;
                }

                audioSource.clip = sound.Clip;
                audioSource.outputAudioMixerGroup = sound.MixerGroup;
                audioSource.loop = true;
                audioSource.Play();

                _musicState[trackSlot].AudioSources.Add(audioSource);
            }

            // Slot 0 uses the snapshot named "Track1" and slot 1 uses "Track2", so the music mixer
            // must define snapshots with those names.
            AudioMixerSnapshot fadeTrackIn = AudioSystemData.MusicMixer.FindSnapshot("Track" + (trackSlot + 1));
            if (fadeTrackIn == null)
            {
                Log.Error(LogGroups.Audio, "Cannot find music mixer snapshot to fade track in!");
                yield break;
            }

            fadeTrackIn.TransitionTo(crossfadeTimeSeconds);

            yield return CoreUtil.WaitForSecondsOrBreak(crossfadeTimeSeconds);

            // The old track is stopped only after the crossfade wait, so both slots stay busy
            // until then.
            StopMusicTrack(previousTrack);

            _musicTransitionCoroutine = null;
        }

        private void StopMusicTrack(MusicStateInternal musicState)
        {
            // Stops each source and returns it to the pool with no clip or group, then unloads the
            // clip data and marks the slot free.
            foreach (AudioSource source in musicState.AudioSources)
            {
                source.Stop();
                source.clip = null;
                source.outputAudioMixerGroup = null;
                _musicAudioSourcePool.Release(source);
            }
            musicState.AudioSources.Clear();

            if (musicState.MusicDefinition != null)
            {
                foreach (CoreMusicData.MusicClipDefinition clipDefinition in musicState.MusicDefinition.Clips)
                {
                    clipDefinition.Clip.UnloadAudioData();
                }
            }

            musicState.Playing = false;
            musicState.MusicDefinition = null;
        }

        private IEnumerator CompletelyStopMusic(float stopTimeSeconds)
        {
            // Waits for any running transition, so the newly started track is included in the
            // stop.
            if (_musicTransitionCoroutine != null)
            {
                yield return _musicTransitionCoroutine;
            }

            if (AudioSystemData.MusicMixMuteSnapshot == null)
            {
                Log.Error(LogGroups.Audio, "Cannot smoothly stop music because Music Mixer does not have mute snapshot defined.");
                yield break;
            }

            AudioSystemData.MusicMixMuteSnapshot.TransitionTo(stopTimeSeconds);

            yield return CoreUtil.WaitForSecondsOrBreak(stopTimeSeconds);

            // Both slots are stopped once the mute snapshot has finished fading.
            foreach (MusicStateInternal musicState in _musicState)
            {
                StopMusicTrack(musicState);
            }

            _musicStopAllCoroutine = null;
        }

        private MusicStateInternal GetCurrentTrack()
        {
            // With two slots this is the slot other than the next one: if the next slot is 0, the
            // current track is in slot 1.
            int trackSlot = (_musicNextTrackSlot + 1) % MUSIC_MAX_MIX_TRACKS;
            return _musicState[trackSlot];
        }

        private MusicStateInternal GetNextTrackSlot()
        {
            return _musicState[_musicNextTrackSlot];
        }

        private bool IsMusicSlotOpen()
        {
            // True if either slot is idle; false only while both hold tracks, as during a
            // crossfade.
            foreach (MusicStateInternal d in _musicState)
            {
                if (!d.Playing)
                {
                    return true;
                }
            }

            return false;
        }

        private float VolumeToDecibelAttenuation(float volumeZeroToOne, float maxDecibelValue = 0.0f)
        {
            // Maps linear volume to decibels. A volume of 0.5 gives log10(0.5)×20 ≈ -6.02 dB plus
            // the offset. A volume of 0 is clamped to 0.0001, which gives -80 dB. The sum is kept
            // between -80 and 0.
            return Mathf.Clamp(Mathf.Log10(Mathf.Clamp(volumeZeroToOne, 0.0001f, 1.0f)) * 20.0f + maxDecibelValue, -80.0f, 0.0f);
        }

        //
        // internal structures
        //

        private class MusicStateInternal
        {
            /// <summary>
            /// Set when a slot is filled in PlayMusicInternal and cleared by StopMusicTrack;
            /// IsMusicSlotOpen reads it.
            /// </summary>
            public bool Playing;
            public CoreMusicData.MusicDefinition MusicDefinition;
            public List<AudioSource> AudioSources = new(5);
        }

        private struct SoundEffectStateInternal
        {
            public AudioSource AudioSource;
            /// <summary>
            /// Compared in PlaySfx to drop repeats of the same cue within
            /// MINIMUM_TRIGGER_SEPARATION_TIME_SECONDS.
            /// </summary>
            public int CueHash;
            public float TimePlayed;
            public AudioSfxPriority Priority;
        }
    }
}
