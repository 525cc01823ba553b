// Stand-in for the Unity engine (UnityEngine.Video): VideoPlayer, VideoClip and the video enums. No video is decoded
// or shown: a played video "runs" for two frames of the frame loop and then reaches its end, raising
// loopPointReached (a looping one starts over; a non-looping one stops). Prepare completes in the next frame and
// raises prepareCompleted. time counts seconds since the video started (unscaled clock).
using System;
using UnityEngine.StandIn;

namespace UnityEngine.Video
{
    public enum VideoRenderMode
    {
        CameraFarPlane = 0,
        CameraNearPlane = 1,
        RenderTexture = 2,
        MaterialOverride = 3,
        APIOnly = 4
    }

    public enum VideoAspectRatio
    {
        NoScaling = 0,
        FitVertically = 1,
        FitHorizontally = 2,
        FitInside = 3,
        FitOutside = 4,
        Stretch = 5
    }

    public enum VideoAudioOutputMode
    {
        None = 0,
        AudioSource = 1,
        Direct = 2,
        APIOnly = 3
    }

    public enum VideoSource
    {
        VideoClip = 0,
        Url = 1
    }

    public sealed class VideoClip : Object
    {
        public string originalPath { get; internal set; }
    }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        /// <summary>How many frames of the frame loop a played video lasts here.</summary>
        internal const int FramesPerVideo = 2;

        private string m_Url;
        private VideoClip m_Clip;
        private AudioSource[] m_TargetAudioSources = new AudioSource[1];
        private bool m_Playing;
        private bool m_Paused;
        private bool m_Prepared;
        private bool m_Preparing;
        private int m_Generation;
        private float m_StartClock;
        private float m_PausedTime;

        public VideoPlayer()
        {
            playOnAwake = true;
            renderMode = VideoRenderMode.MaterialOverride;
            aspectRatio = VideoAspectRatio.FitHorizontally;
            audioOutputMode = VideoAudioOutputMode.Direct;
            targetCameraAlpha = 1f;
            playbackSpeed = 1f;
        }

        public event EventHandler prepareCompleted;
        public event EventHandler started;
        public event EventHandler loopPointReached;

        public VideoSource source { get; set; }

        public string url
        {
            get { return m_Url; }
            set
            {
                if (m_Url == value) return;
                m_Url = value;
                source = VideoSource.Url;
                ResetPlayback();
            }
        }

        public VideoClip clip
        {
            get { return m_Clip; }
            set
            {
                if (m_Clip == value) return;
                m_Clip = value;
                source = VideoSource.VideoClip;
                ResetPlayback();
            }
        }

        public bool playOnAwake { get; set; }
        public bool isLooping { get; set; }
        public bool waitForFirstFrame { get; set; }
        public bool skipOnDrop { get; set; }
        public float playbackSpeed { get; set; }
        public VideoRenderMode renderMode { get; set; }
        public VideoAspectRatio aspectRatio { get; set; }
        public VideoAudioOutputMode audioOutputMode { get; set; }
        public Camera targetCamera { get; set; }
        public float targetCameraAlpha { get; set; }
        public RenderTexture targetTexture { get; set; }

        public bool isPlaying { get { return m_Playing && !m_Paused; } }
        public bool isPaused { get { return m_Playing && m_Paused; } }
        public bool isPrepared { get { return m_Prepared; } }

        /// <summary>Seconds since the video started.</summary>
        public double time
        {
            get
            {
                if (!m_Playing) return 0.0;
                if (m_Paused) return m_PausedTime;
                return (Time.unscaledTime - m_StartClock) * playbackSpeed;
            }
        }

        public void SetTargetAudioSource(ushort trackIndex, AudioSource source)
        {
            if (trackIndex >= m_TargetAudioSources.Length) Array.Resize(ref m_TargetAudioSources, trackIndex + 1);
            m_TargetAudioSources[trackIndex] = source;
        }

        public AudioSource GetTargetAudioSource(ushort trackIndex)
        {
            return trackIndex < m_TargetAudioSources.Length ? m_TargetAudioSources[trackIndex] : null;
        }

        private bool HasSource
        {
            get { return source == VideoSource.Url ? !string.IsNullOrEmpty(m_Url) : m_Clip != null; }
        }

        private void ResetPlayback()
        {
            m_Generation++;
            m_Playing = false;
            m_Paused = false;
            m_Prepared = false;
            m_Preparing = false;
        }

        public void Prepare()
        {
            if (m_Prepared || m_Preparing || !HasSource) return;
            m_Preparing = true;
            int generation = m_Generation;
            MainThreadDispatcher.EveryFrame(() =>
            {
                if (generation != m_Generation || !m_Preparing) return false;
                m_Preparing = false;
                m_Prepared = true;
                EventHandler h = prepareCompleted;
                if (h != null) h(this);
                return false;
            });
        }

        public void Play()
        {
            if (!HasSource) return;
            if (m_Playing && m_Paused)
            {
                m_Paused = false;
                m_StartClock = Time.unscaledTime - m_PausedTime / Math.Max(1E-06f, playbackSpeed);
                return;
            }
            if (m_Playing) return;
            m_Generation++;
            m_Preparing = false;
            m_Prepared = true;
            m_Playing = true;
            m_Paused = false;
            m_StartClock = Time.unscaledTime;
            EventHandler s = started;
            if (s != null) s(this);
            int generation = m_Generation;
            int framesLeft = FramesPerVideo;
            MainThreadDispatcher.EveryFrame(() =>
            {
                if (generation != m_Generation || !m_Playing) return false;
                if (m_Paused) return true;
                if (--framesLeft > 0) return true;
                if (!isLooping)
                {
                    m_Playing = false;
                    m_Generation++;
                }
                else
                {
                    m_StartClock = Time.unscaledTime;
                    framesLeft = FramesPerVideo;
                }
                EventHandler h = loopPointReached;
                if (h != null) h(this);
                return isLooping && generation == m_Generation && m_Playing;
            });
        }

        public void Pause()
        {
            if (!m_Playing || m_Paused) return;
            m_PausedTime = (float)time;
            m_Paused = true;
        }

        public void Stop()
        {
            m_Generation++;
            m_Playing = false;
            m_Paused = false;
            m_Prepared = false;
            m_Preparing = false;
        }
    }
}
