namespace LansaLix
{
    /// <summary>
    /// Names of the video playback backends as stored in the preferences.
    /// </summary>
    public static class VideoBackend
    {
        public const PreferencesManager.VideoPlaybackBackend AVPro = PreferencesManager.VideoPlaybackBackend.AVProVideo;
    }
}
