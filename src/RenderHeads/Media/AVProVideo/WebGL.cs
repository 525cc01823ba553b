/*
 * JavaScript library choice for WebGL playback: none, dash.js, hls.js, or custom.
 */
namespace RenderHeads.Media.AVProVideo
{
	public static class WebGL
	{
		public enum ExternalLibrary
		{
			None,
			DashJs,
			HlsJs,
			Custom,
		};
	}
}
