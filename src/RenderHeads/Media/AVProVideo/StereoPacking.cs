/*
 * How stereo frames are packed: none, top-bottom, left-right, or custom UV.
 */
namespace RenderHeads.Media.AVProVideo
{
    public enum StereoPacking
    {
        None,
        TopBottom,
        LeftRight,
        CustomUV,
    };
}
