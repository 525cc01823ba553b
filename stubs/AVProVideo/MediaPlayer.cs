// Stand-in for the AVPro Video plugin (RenderHeads.Media.AVProVideo): MediaPlayer, its playback
// control, its event list, and the DisplayUGUI component that shows a player. No video is decoded or
// drawn: an opened video has no frames, so once played it runs to its end at once. The player's
// events follow on the next frames of the engine loop: MetaDataReady and ReadyToPlay on the first
// Update after opening, Started and FirstFrameReady on the first Update after Play, FinishedPlaying on
// the Update after that (a looping video keeps playing instead). An empty path raises Error with
// ErrorCode.LoadFailed.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    public interface IMediaControl
    {
        bool CanPlay();
        bool IsPlaying();
        bool IsPaused();
        bool IsFinished();
        bool IsLooping();
        void SetLooping(bool looping);
        void Play();
        void Pause();
        void Stop();
        void Rewind();
        float GetCurrentTimeMs();
        void SetVolume(float volume);
        float GetVolume();
    }

    public class MediaPlayerEvent
    {
        public enum EventType
        {
            MetaDataReady,
            ReadyToPlay,
            Started,
            FirstFrameReady,
            FinishedPlaying,
            Closing,
            Error,
            SubtitleChange,
            Stalled,
            Unstalled,
            ResolutionChanged,
            StartedSeeking,
            FinishedSeeking,
            StartedBuffering,
            FinishedBuffering,
            PropertiesChanged,
            PlaylistItemChanged,
            PlaylistFinished
        }

        private readonly List<Action<MediaPlayer, EventType, ErrorCode>> _listeners = new List<Action<MediaPlayer, EventType, ErrorCode>>();

        public void AddListener(Action<MediaPlayer, EventType, ErrorCode> call)
        {
            _listeners.Add(call);
        }

        public void RemoveListener(Action<MediaPlayer, EventType, ErrorCode> call)
        {
            _listeners.Remove(call);
        }

        public void RemoveAllListeners()
        {
            _listeners.Clear();
        }

        public bool HasListeners()
        {
            return _listeners.Count > 0;
        }

        public void Invoke(MediaPlayer player, EventType eventType, ErrorCode errorCode)
        {
            foreach (var listener in _listeners.ToArray())
            {
                listener(player, eventType, errorCode);
            }
        }
    }

    public class MediaPlayer : MonoBehaviour
    {
        public enum FileLocation
        {
            AbsolutePathOrURL,
            RelativeToProjectFolder,
            RelativeToStreamingAssetsFolder,
            RelativeToDataFolder,
            RelativeToPersistentDataFolder
        }

        private class StandInControl : IMediaControl
        {
            public bool Opened;
            public bool Ready;
            public bool PlayRequested;
            public bool Playing;
            public bool Paused;
            public bool Finished;
            public bool Looping;
            public float Volume = 1f;
            public float TimeMs;

            public bool CanPlay() { return Ready; }
            public bool IsPlaying() { return Playing && !Paused; }
            public bool IsPaused() { return Paused; }
            public bool IsFinished() { return Finished; }
            public bool IsLooping() { return Looping; }
            public void SetLooping(bool looping) { Looping = looping; }

            public void Play()
            {
                if (!Opened)
                {
                    return;
                }
                PlayRequested = true;
                Paused = false;
                if (Finished)
                {
                    // Playing again after the end starts over.
                    Finished = false;
                    Playing = false;
                    TimeMs = 0f;
                }
            }

            public void Pause()
            {
                if (Playing)
                {
                    Paused = true;
                }
            }

            public void Stop()
            {
                PlayRequested = false;
                Playing = false;
                Paused = false;
            }

            public void Rewind()
            {
                TimeMs = 0f;
            }

            /// <summary>
            /// The time never moves here: Update does not advance it while playing, so it stays at
            /// zero or where Rewind left it, whereas a real AVPro player reports the position it
            /// has reached in the video.
            /// </summary>
            public float GetCurrentTimeMs() { return TimeMs; }
            /// <summary>
            /// The volume is only stored and read back, since nothing is played here; AVPro applies
            /// it to the video's audio output.
            /// </summary>
            public void SetVolume(float volume) { Volume = volume; }
            public float GetVolume() { return Volume; }
        }

        public FileLocation m_VideoLocation = FileLocation.RelativeToStreamingAssetsFolder;
        public string m_VideoPath;
        public bool m_AutoOpen = true;
        public bool m_AutoStart = true;
        public bool m_Loop;
        public float m_Volume = 1f;

        private readonly MediaPlayerEvent _events = new MediaPlayerEvent();
        private StandInControl _control;
        private bool _startedRaised;
        private bool _errorPending;

        /// <summary>
        /// Null until a video has been opened.
        /// </summary>
        public IMediaControl Control => _control;

        public MediaPlayerEvent Events => _events;

        /// <summary>The full path of the video last opened.</summary>
        public string VideoOpened { get; private set; }

        public bool OpenVideoFromFile(FileLocation location, string path, bool autoPlay = true)
        {
            m_VideoLocation = location;
            m_VideoPath = path;
            m_AutoStart = autoPlay;
            return OpenMedia(autoPlay);
        }

        public bool OpenMedia(bool autoPlay = true)
        {
            _control = new StandInControl { Looping = m_Loop, Volume = m_Volume };
            _startedRaised = false;
            if (string.IsNullOrEmpty(m_VideoPath))
            {
                VideoOpened = null;
                _errorPending = true;
                return false;
            }
            _errorPending = false;
            VideoOpened = GetFullPath(m_VideoLocation, m_VideoPath);
            _control.Opened = true;
            if (autoPlay)
            {
                _control.PlayRequested = true;
            }
            return true;
        }

        public void Play()
        {
            _control?.Play();
        }

        public void Pause()
        {
            _control?.Pause();
        }

        public void Stop()
        {
            _control?.Stop();
        }

        public void CloseVideo()
        {
            if (_control != null)
            {
                _events.Invoke(this, MediaPlayerEvent.EventType.Closing, ErrorCode.None);
            }
            _control = null;
            VideoOpened = null;
            _errorPending = false;
        }

        public static string GetFullPath(FileLocation location, string path)
        {
            switch (location)
            {
                case FileLocation.RelativeToStreamingAssetsFolder:
                    return System.IO.Path.Combine(Application.streamingAssetsPath, path);
                case FileLocation.RelativeToDataFolder:
                    return System.IO.Path.Combine(Application.dataPath, path);
                case FileLocation.RelativeToPersistentDataFolder:
                    return System.IO.Path.Combine(Application.persistentDataPath, path);
                case FileLocation.RelativeToProjectFolder:
                    return System.IO.Path.GetFullPath(System.IO.Path.Combine(Application.dataPath, "..", path));
                default:
                    return path;
            }
        }

        private void Start()
        {
            if (_control == null && m_AutoOpen && !string.IsNullOrEmpty(m_VideoPath))
            {
                OpenMedia(m_AutoStart);
            }
        }

        private void Update()
        {
            if (_errorPending)
            {
                _errorPending = false;
                _events.Invoke(this, MediaPlayerEvent.EventType.Error, ErrorCode.LoadFailed);
                return;
            }
            var control = _control;
            if (control == null || !control.Opened)
            {
                return;
            }
            if (!control.Ready)
            {
                control.Ready = true;
                _events.Invoke(this, MediaPlayerEvent.EventType.MetaDataReady, ErrorCode.None);
                _events.Invoke(this, MediaPlayerEvent.EventType.ReadyToPlay, ErrorCode.None);
                if (_control != control)
                {
                    return;
                }
            }
            if (control.Paused || !control.PlayRequested)
            {
                return;
            }
            if (!control.Playing)
            {
                control.Playing = true;
                if (!_startedRaised)
                {
                    _startedRaised = true;
                    _events.Invoke(this, MediaPlayerEvent.EventType.Started, ErrorCode.None);
                    _events.Invoke(this, MediaPlayerEvent.EventType.FirstFrameReady, ErrorCode.None);
                }
                return;
            }
            if (control.Looping)
            {
                return;
            }
            // The video has no frames, so it has reached its end.
            control.Playing = false;
            control.PlayRequested = false;
            control.Finished = true;
            _events.Invoke(this, MediaPlayerEvent.EventType.FinishedPlaying, ErrorCode.None);
        }

        private void OnDestroy()
        {
            CloseVideo();
        }
    }

    /// <summary>
    /// Shows a MediaPlayer's video on a UI canvas; here it only holds the player it shows.
    /// </summary>
    public class DisplayUGUI : MonoBehaviour
    {
        [SerializeField]
        private MediaPlayer _mediaPlayer;

        public MediaPlayer CurrentMediaPlayer
        {
            get { return _mediaPlayer; }
            set { _mediaPlayer = value; }
        }
    }
}
