/*
 * How an alpha channel is packed into the video frame: none, top-bottom, or left-right.
 */
namespace RenderHeads.Media.AVProVideo
{
    public enum AlphaPacking
    {
        None,
        TopBottom,
        LeftRight,
    };
}
