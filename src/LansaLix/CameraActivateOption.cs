/*
 * Chooses whether a camera becomes active by an instant cut or by interpolation.
 */
namespace LansaLix
{
    public enum CameraActivateOption
    {
        CutToCamera = 0,
        InterpToCamera = 1,
    }
}
