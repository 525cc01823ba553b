/*
 * Mirrors the game camera's view but renders only the Character_Lights layer, using a replacement
 * stencil shader, into a screen-sized render texture. The texture is recreated whenever its size
 * differs from the screen's, and RimLightingChangedSignal fires so users can pick up the new one.
 * A global shader keyword follows the component's enabled state.
 */
using LansaLix;
using UnityEngine;
using UnityEngine.Rendering;

[RequireComponent(typeof(Camera))]
public class RimLightCamera : MonoBehaviour
{
    public static bool EnabledInEditor
    {
        get; private set;
    }
    public Signal RimLightingChangedSignal { get; } = new Signal();

    [SerializeField] private Camera _gameCamera;
    [SerializeField] private Shader _stencilShader;

    private Camera _camera;

    private void Awake()
    {
        _camera = GetComponent<Camera>();

        UpdateCameraSettings();
        UpdateRenderTexture(Screen.width, Screen.height);
    }

    private void OnEnable()
    {
        // The keyword is global, so it affects every shader while this camera is enabled.
        Shader.EnableKeyword("CHARACTER_RIM_LIGHTING_ON");
    }
    private void OnDisable()
    {
        Shader.DisableKeyword("CHARACTER_RIM_LIGHTING_ON");
    }
    private void OnDestroy()
    {
        // Clears the global keyword and frees the render texture's memory.
        OnDisable();
        DestroyRenderTexture();
    }
    public Camera GetCamera()
    {
        return _camera;
    }
    private void Update()
    {
        // Checked every frame, so a window resize recreates the texture on the next frame.
        UpdateRenderTexture(Screen.width, Screen.height);
    }
    private void UpdateCameraSettings()
    {
        // CopyFrom overwrites every camera setting, targetTexture included, so the texture is
        // saved first and restored afterwards.
        RenderTexture renderTexture = _camera.targetTexture;
        _camera.CopyFrom(_gameCamera);
        _camera.clearFlags = CameraClearFlags.SolidColor;
        _camera.backgroundColor = Color.black;
        // NameToLayer returns a layer index, and the shift turns it into a one-bit mask; for
        // example, layer 9 gives 512.
        _camera.cullingMask = 1 << LayerMask.NameToLayer("Character_Lights");
        _camera.targetTexture = renderTexture;
        _camera.SetReplacementShader(_stencilShader, null);
        _camera.allowHDR = false;
        _camera.allowMSAA = false;
        _camera.allowDynamicResolution = false;
    }
    private void UpdateRenderTexture(int width, int height)
    {
        if (_camera != null)
        {
            if (_camera.targetTexture == null ||
                _camera.targetTexture.width != width ||
                _camera.targetTexture.height != height)
            {
                CreateRenderTexture(width, height);
                RimLightingChangedSignal.Dispatch();
            }
        }
    }
    private void CreateRenderTexture(int width, int height)
    {
        // The old texture's GPU memory is released before the new texture replaces it.
        _camera.targetTexture?.Release();

        // A depth of 0 bits creates the texture without a depth buffer.
        RenderTextureDescriptor descriptor = new RenderTextureDescriptor(width, height, RenderTextureFormat.DefaultHDR, 0);
        descriptor.autoGenerateMips = false;
        descriptor.dimension = TextureDimension.Tex2D;
        descriptor.sRGB = false;
        descriptor.useMipMap = false;
        _camera.targetTexture = new RenderTexture(descriptor);
    }
    private void DestroyRenderTexture()
    {
        if (_camera?.targetTexture != null)
        {
            _camera.targetTexture.Release();
            _camera.targetTexture = null;
        }
    }
}
