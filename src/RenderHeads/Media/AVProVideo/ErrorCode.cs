namespace RenderHeads.Media.AVProVideo
{
    /// <summary>
    /// Error codes for registered for DeviceError events
    /// </summary>
    public enum ErrorCode
    {
        /// <summary>
        /// Codes are spaced by hundreds; None is 0, so an unset code reads as None.
        /// </summary>
        None = 0,

        /// <summary>
        /// Failed to load specified file or url
        /// </summary>
        LoadFailed = 100,

        /// <summary>
        /// Failed to decode stream
        /// </summary>
        DecodeFailed = 200,
    };
}
