/*
 * Holds one rim light's settings for the renderer and gives access to the stencil texture rendered
 * by its linked RimLightCamera.
 */
using UnityEngine;

public class RimLight : MonoBehaviour
{
    public enum Id
    {
        A,
        B
    }

    [SerializeField] private Id _id;
    [SerializeField] private bool _enabled = true;
    [SerializeField] private Color _color = new Color(1f, 1f, 1f, 0.3f);
    [SerializeField] private float _thickness = 0.003f;
    [SerializeField] private float _angle;
    [SerializeField] private RimLightCamera _camera;

    public int GetId()
    {
        // Returns the enum ordinal: A gives 0 and B gives 1.
        return (int)_id;
    }

    public Color GetColor()
    {
        return _color;
    }

    public float GetThickness()
    {
        return _thickness;
    }

    public float GetAngle()
    {
        return _angle;
    }

    private int GetTextureWidth()
    {
        // Falls back to 0 when the camera, its Camera or its target texture is missing.
        return _camera.OrNull()?.GetCamera()?.targetTexture?.width ?? 0;
    }

    private int GetTextureHeight()
    {
        return _camera.OrNull()?.GetCamera()?.targetTexture?.height ?? 0;
    }

    public Texture GetStencilTexture()
    {
        // RimLightCamera replaces this texture whenever the screen size changes, and dispatches
        // RimLightingChangedSignal when it does.
        return _camera.OrNull()?.GetCamera()?.targetTexture;
    }

    public RimLightCamera GetRimLightCamera()
    {
        return _camera.OrNull();
    }

    public bool IsEnabled()
    {
        return _enabled;
    }
}
