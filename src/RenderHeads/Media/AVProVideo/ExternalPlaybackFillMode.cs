/*
 * External playback fill choices: Resize, ResizeAspect or ResizeAspectFill.
 */
namespace RenderHeads.Media.AVProVideo
{
	public enum ExternalPlaybackFillMode
	{
		Resize,
		ResizeAspect,
		ResizeAspectFill,
	};
}
