/*
 * Projection of the video frame: normal, 360 or 180 equirectangular, 3x2 cube map, or unknown.
 */
namespace RenderHeads.Media.AVProVideo
{
    public enum VideoMapping
    {
        Unknown,
        Normal,
        EquiRectangular360,
        EquiRectangular180,
        CubeMap3x2,
    }
}
