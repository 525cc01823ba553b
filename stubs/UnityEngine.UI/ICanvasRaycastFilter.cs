// Stand-in for Unity's UI module (UnityEngine): ICanvasRaycastFilter, implemented by components that decide whether a
// screen point counts as a hit on their UI element.
namespace UnityEngine
{
    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }
}
