namespace LansaLix
{
    /// <summary>
    /// Handlers receive the player that raised the event, so one handler can serve several players.
    /// </summary>
    public delegate void VideoEvent(IVideoPlayer player);

    /// <summary>
    /// Interface for all video players under various plugins.
    /// </summary>
    public interface IVideoPlayer
    {
        /// <summary>
        /// Create video player and preload it with given video.
        /// </summary>
        /// <param name="pathToVideoFile">The path.</param>
        void Play(string pathToVideoFile);

        /// <summary>
        /// Stop currently playing video and unload it.
        /// </summary>
        void Stop();

        bool IsValid();

        bool IsPlaying();
        bool IsPaused();

        /// <summary>
        /// The time the video is currently playing at.
        /// </summary>
        /// <returns>The time the video has played at.</returns>
        double GetTime();

        /// <summary>
        /// Set the volume value from zero to 1.
        /// </summary>
        /// <param name="volumeZeroToOne"></param>
        void SetVolume(float volumeZeroToOne);

        /// <summary>
        /// Called when we reach loop video.
        /// </summary>
        event VideoEvent LoopPointReached;
    }
}
