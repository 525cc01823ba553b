// Stand-in for the Unity engine (UnityEngine): AudioClip, AudioDataLoadState, AudioSource and AudioListener. There is
// no audio output: a clip's data "loads" at once; a source plays on the clock (Time.unscaledTime, scaled by pitch),
// so isPlaying and time behave as in Unity: a non-looping source stops at the end of its clip, a looping one
// wraps; volume, pitch, loop and the mixer group are kept.
using System;

namespace UnityEngine
{
    public enum AudioDataLoadState
    {
        Unloaded = 0,
        Loading = 1,
        Loaded = 2,
        Failed = 3
    }

    public sealed class AudioClip : Object
    {
        private AudioDataLoadState m_LoadState = AudioDataLoadState.Unloaded;
        private int m_Samples;
        private int m_Channels = 1;
        private int m_Frequency = 44100;

        /// <summary>
        /// The stream flag is ignored and no sample data is stored. In Unity, a clip made this way
        /// holds PCM data that can be read and written.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.m_Samples = Math.Max(0, lengthSamples);
            clip.m_Channels = Math.Max(1, channels);
            clip.m_Frequency = Math.Max(1, frequency);
            clip.m_LoadState = AudioDataLoadState.Loaded;
            return clip;
        }

        public int samples { get { return m_Samples; } }
        public int channels { get { return m_Channels; } }
        public int frequency { get { return m_Frequency; } }

        /// <summary>Length in seconds.</summary>
        public float length { get { return (float)m_Samples / m_Frequency; } }

        public AudioDataLoadState loadState { get { return m_LoadState; } }

        public bool LoadAudioData()
        {
            m_LoadState = AudioDataLoadState.Loaded;
            return true;
        }

        public bool UnloadAudioData()
        {
            m_LoadState = AudioDataLoadState.Unloaded;
            return true;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        private AudioClip m_Clip;
        private float m_Volume = 1f;
        private float m_Pitch = 1f;
        private bool m_Playing;
        private bool m_Paused;
        private float m_StartClock;   // unscaled time at which position 0 would have been
        private float m_PausedAt;

        public AudioSource()
        {
            playOnAwake = true;
        }

        public AudioClip clip
        {
            get { return m_Clip; }
            set
            {
                if (m_Clip == value) return;
                m_Clip = value;
                m_Playing = false;
                m_Paused = false;
            }
        }

        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }

        public float pitch
        {
            get { return m_Pitch; }
            set
            {
                float t = time;
                m_Pitch = Mathf.Clamp(value, -3f, 3f);
                time = t;
            }
        }

        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        private float Clock { get { return Time.unscaledTime; } }

        private float RawPosition
        {
            // Only the size of the pitch sets the rate, so a negative pitch also moves forward. In
            // Unity, a negative pitch plays the clip backwards.
            get { return m_Paused ? m_PausedAt : (Clock - m_StartClock) * Math.Abs(m_Pitch); }
        }

        public bool isPlaying
        {
            get
            {
                if (!m_Playing || m_Paused || m_Clip == null) return false;
                if (loop) return m_Clip.length > 0f;
                return RawPosition < m_Clip.length;
            }
        }

        /// <summary>Playback position in seconds.</summary>
        public float time
        {
            get
            {
                if (!m_Playing || m_Clip == null) return 0f;
                float length = m_Clip.length;
                float pos = RawPosition;
                if (length <= 0f) return 0f;
                return loop ? pos % length : Math.Min(pos, length);
            }
            set
            {
                float pos = Math.Max(0f, value);
                if (m_Paused) m_PausedAt = pos;
                else m_StartClock = Clock - (Math.Abs(m_Pitch) > 0f ? pos / Math.Abs(m_Pitch) : 0f);
            }
        }

        public void Play()
        {
            if (m_Clip == null) return;
            m_Playing = true;
            m_Paused = false;
            m_StartClock = Clock;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
        }

        public void Pause()
        {
            if (!m_Playing || m_Paused) return;
            m_PausedAt = RawPosition;
            m_Paused = true;
        }

        public void UnPause()
        {
            if (!m_Paused) return;
            m_Paused = false;
            time = m_PausedAt;
        }
    }

    public sealed class AudioListener : Behaviour
    {
        private static float s_Volume = 1f;

        public static float volume { get { return s_Volume; } set { s_Volume = Mathf.Clamp01(value); } }

        /// <summary>
        /// The value is only stored: sources here keep running on the clock. In Unity, setting
        /// pause pauses every audio source.
        /// </summary>
        public static bool pause { get; set; }
    }
}
