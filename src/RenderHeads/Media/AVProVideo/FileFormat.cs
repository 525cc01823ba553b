namespace RenderHeads.Media.AVProVideo
{
	/// <summary>
	/// The media stream file format.
	/// </summary>
	public enum FileFormat
	{
		/// <summary>
		/// The platform cannot determine what stream file format this is (e.g. it is a local file or non streaming)
		/// </summary>
		Unknown,
		/// <summary>
		/// Apple HLS or HTTP Live Streaming
		/// </summary>
		HLS,
		/// <summary>
		/// Dynamic Adaptive Streaming over HTTP or MPEG-DASH
		/// </summary>
		DASH,
		/// <summary>
		/// Microsoft SmoothStreaming
		/// </summary>
		SmoothStreaming,
	};
}
