/*
 * Coordinate space for a path: full 3D, or the xy or xz plane.
 */
namespace PathCreation
{
    public enum PathSpace
    {
        xyz,
        xy,
        xz
    }
}
