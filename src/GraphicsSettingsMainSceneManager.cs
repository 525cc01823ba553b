/*
 * Applies graphics quality settings to the game camera, its post-processing volume and the main
 * light. Once the dependency injector supplies the preferences manager, the settings come from a
 * fixed platform quality or from the player's preference. In the preference case the component
 * also listens for later changes. Each application sets MSAA, ambient occlusion, motion blur,
 * bloom and its fast mode, and turns hard shadows on the light on or off. Start finds the volume
 * before registering as a client, and OnDestroy drops the listener and the registration.
 */
using LansaLix;
using LansaLix.Loading;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class GraphicsSettingsMainSceneManager : MonoBehaviour, IClient
{
    [SerializeField] private Camera gameCamera;
    [SerializeField] private Light mainTrainLight;

    private PreferencesManager preferencesManager;
    
    /// <summary>
    /// The helpers below read this volume's shared profile, so any toggles go to the shared profile
    /// asset rather than a per-volume copy.
    /// </summary>
    private PostProcessVolume postProcessVolume;
    
    private void Start()
    {
        // The volume is looked up before registering, so it is already set when a provider
        // callback applies settings.
        postProcessVolume = gameCamera.GetComponentInChildren<PostProcessVolume>();
        DepInjector.AddClient(this);
    }

    private void OnDestroy()
    {
        // The null check covers the case where no preferences manager was ever mapped.
        preferencesManager?.graphicsQualityPreferenceChanged.RemoveListener(HandlePreferencesChanged);
        DepInjector.RemoveClient(this);
    }

    public void NewProviderAvailable(IProvider newProvider)
    {
        // The method only acts when this provider fills preferencesManager; other providers pass
        // through.
        if (DepInjector.MapProvider(newProvider, ref preferencesManager))
        {
            if (AppManager.PlatformServices.HasFixedGraphicsQuality())
            {
                // On fixed-quality platforms the platform value is applied once and no listener is
                // added, so player preference changes are ignored.
                HandlePreferencesChanged(AppManager.PlatformServices.GetGraphicsQuality());
            }
            else
            {
                preferencesManager.graphicsQualityPreferenceChanged.AddListener(HandlePreferencesChanged);
                // The current value is applied immediately, because the listener only covers later
                // changes.
                HandlePreferencesChanged(preferencesManager.GraphicsQuality);
            }
        }
    }

    public void NewProviderFullyInstalled(IProvider newProvider)
    {
    }

    public void ProviderRemoved(IProvider removeProvider)
    {
        DepInjector.UnmapProvider(removeProvider, ref preferencesManager);
    }

    private void HandlePreferencesChanged(GraphicsSettingsManager.GraphicsQuality graphicsQuality)
    {
        gameCamera.allowMSAA = graphicsQuality.msaa;
        EnablePostProcessLayer<AmbientOcclusion>(postProcessVolume, graphicsQuality.ambientOcclusion);
        EnablePostProcessLayer<MotionBlur>(postProcessVolume, graphicsQuality.motionBlur);
        EnablePostProcessLayer<Bloom>(postProcessVolume, graphicsQuality.bloom);
        if (TryGetPostProcessLayer<Bloom>(postProcessVolume, out var bloom))
        {
            // overrideState must be true, or the volume ignores the fastMode value set here.
            bloom.fastMode.overrideState = true;
            bloom.fastMode.value = graphicsQuality.fastBloom;
        }
        
        // Shadows
        if (mainTrainLight != null)
        {
            // Only hard shadows or none are chosen here; soft shadows are never selected.
            mainTrainLight.shadows = graphicsQuality.LightsCastShadows ? LightShadows.Hard : LightShadows.None;
        }
    }
    
    private void EnablePostProcessLayer<T>(PostProcessVolume volume, bool enable) where T : PostProcessEffectSettings
    {
        // The method does nothing when there is no profile or the profile lacks effect T.
        if (TryGetPostProcessLayer<T>(volume, out var layer))
        {
            layer.enabled.value = enable;
        }
    }
    
    /// <summary>
    /// Returns false with layer null when the volume has no shared profile or that profile has no
    /// settings of type T.
    /// </summary>
    private bool TryGetPostProcessLayer<T>(PostProcessVolume volume, out T layer) where T : PostProcessEffectSettings
    {
        layer = default(T);
        var profile = volume.sharedProfile;
        if (profile == null)
        {
            return false;
        }

        profile.TryGetSettings<T>(out layer);

        return layer != null;
    }
}
