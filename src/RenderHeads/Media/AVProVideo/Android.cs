namespace RenderHeads.Media.AVProVideo
{
	/// <summary>
	/// VideoApi numbering starts at 1, so default(Android.VideoApi) is 0 and matches neither
	/// backend; set it explicitly.
	/// </summary>
	public static class Android
	{
		/// <summary>
		/// Which video player backend to use
		/// </summary>
		public enum VideoApi
		{
			/// <summary>
			/// Use the native Android.Media.MediaPlayer interface
			/// Supports the following formats: H264, WMV, 3GP, MPEG-4 SP, VP8.
			/// 'Adaptive' is limited to 480p on lower devices, 1080p for mid-range and all 4k are limited to 30fps.
			/// </summary>
			MediaPlayer = 1,

			/// <summary>
			/// Use the open source ExoPlayer library: https://github.com/google/ExoPlayer
			/// MediaPlayer is preferred over ExoPlayer for most situations as ExoPlayer requires a lot of work to setup and use.
			/// </summary>
			ExoPlayer = 2,
		}
	}
}
