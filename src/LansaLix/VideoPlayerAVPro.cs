/*
 * Adapts an AVPro MediaPlayer on the same object to the IVideoPlayer interface. Awake connects the
 * UGUI display to the player. Play subscribes to the player's events, and a FinishedPlaying event
 * is passed on as LoopPointReached.
 */
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.Events;

namespace LansaLix
{
    [RequireComponent(typeof(MediaPlayer))]
    [RequireComponent(typeof(DisplayUGUI))]
    public class VideoPlayerAVPro : MonoBehaviour, IVideoPlayer
    {
        private MediaPlayer _player;
        private DisplayUGUI _display;

        public event VideoEvent LoopPointReached;
        
        private void Awake()
        {
            _player = GetComponent<MediaPlayer>();
            _display = GetComponent<DisplayUGUI>();
            _display.CurrentMediaPlayer = _player;
        }

        public bool IsValid()
        {
            // GetTime, IsPaused, IsPlaying and Stop use Control without a check, so callers rely
            // on this test first.
            return _player != null && _player.Control != null;
        }

        public double GetTime()
        {
            // The player reports milliseconds, so 2500 becomes 2.5 seconds.
            return _player.Control.GetCurrentTimeMs() * 0.001;
        }

        public bool IsPaused()
        {
            return _player.Control.IsPaused();
        }

        public bool IsPlaying()
        {
            return _player.Control.IsPlaying();
        }

        public void SetVolume(float volumeZeroToOne)
        {
            _player.Control?.SetVolume(volumeZeroToOne);
        }

        public void Play(string pathToVideoFile)
        {
            // Removing before adding keeps repeated Play calls from stacking duplicate listeners.
            _player.Events.RemoveListener(AVProEventHandler);
            _player.Events.AddListener(AVProEventHandler);
            
            // The path is opened as an absolute path or URL.
            _player.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, pathToVideoFile, true);
            _player.Control.Play();
        }
        
        public void Stop()
        {
            _player.Control.Stop();
        }

        private void AVProEventHandler(MediaPlayer player, MediaPlayerEvent.EventType type, ErrorCode errorCode)
        {
            if (type == MediaPlayerEvent.EventType.FinishedPlaying)
            {
                LoopPointReached?.Invoke(this);
            }
        }
    }
}
