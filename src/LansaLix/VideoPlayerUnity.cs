/*
 * Wraps Unity's VideoPlayer behind IVideoPlayer. Awake sets it up to draw on the main camera's far
 * plane and play audio through the AudioSource. The built-in loop-point event is forwarded as
 * LoopPointReached until OnDestroy unsubscribes. Awake must run before the other methods, since it
 * fills in both component fields.
 */
using UnityEngine;
using UnityEngine.Video;

namespace LansaLix
{
    [RequireComponent(typeof(VideoPlayer))]
    [RequireComponent(typeof(AudioSource))]
    public class VideoPlayerUnity : MonoBehaviour, IVideoPlayer
    {
        private VideoPlayer _internalVideoPlayer;
        private AudioSource _internalAudioSource;

        public event VideoEvent LoopPointReached;
        
        private void Awake()
        {
            _internalVideoPlayer = GetComponent<VideoPlayer>();
            _internalAudioSource = GetComponent<AudioSource>();
            
            _internalVideoPlayer.playOnAwake = false;
            // The camera is captured once, in Awake.
            _internalVideoPlayer.targetCamera = Camera.main;
            _internalVideoPlayer.renderMode = VideoRenderMode.CameraFarPlane;
            _internalVideoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
            // Audio track 0 goes to the AudioSource, so SetVolume controls its loudness.
            _internalVideoPlayer.SetTargetAudioSource(0, _internalAudioSource);
            _internalVideoPlayer.loopPointReached += InternalLoopPointReached;

            // Mini-hack to get around the resolution limitatiion:
            // On aspect ratios wider than 16:9, fit the video to the screen height
            if ((float) Screen.width / Screen.height > 16.0f / 9.0f)
            {
                // A 2560x1080 screen gives 2.37, which is above 1.78, so the video fits
                // vertically. 1920x1080 equals 16:9 exactly, so it keeps the default.
                _internalVideoPlayer.aspectRatio = VideoAspectRatio.FitVertically;
            }
        }

        private void OnDestroy()
        {
            _internalVideoPlayer.loopPointReached -= InternalLoopPointReached;
        }

        public bool IsValid()
        {
            return _internalVideoPlayer != null;
        }

        public double GetTime()
        {
            return _internalVideoPlayer.time;
        }
        
        public bool IsPaused()
        {
            return _internalVideoPlayer.isPaused;
        }

        public bool IsPlaying()
        {
            return _internalVideoPlayer.isPlaying;
        }

        public void Play(string pathToVideoFile)
        {
            // The url can be a file path or a URL.
            _internalVideoPlayer.url = pathToVideoFile;
            _internalVideoPlayer.Play();
        }
        
        public void SetVolume(float volumeZeroToOne)
        {
            // Values outside the range are clamped: 1.5 plays at 1 and -0.2 at 0.
            _internalAudioSource.volume = Mathf.Clamp01(volumeZeroToOne);
        }

        public void Stop()
        {
            _internalVideoPlayer.Stop();
        }

        private void InternalLoopPointReached(VideoPlayer source)
        {
            LoopPointReached?.Invoke(this);
        }
    }
}
