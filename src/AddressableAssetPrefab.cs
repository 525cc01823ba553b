/*
 * Reports the destruction of an instance spawned from a loaded asset, once, to the asset loading
 * manager that the dependency injector supplies. The runtime key and debug name come from
 * SetAssetRuntimeKey; if no valid key was set, nothing is reported. Both DestroyInstance and
 * Unity's OnDestroy lead to the same report.
 */
using UnityEngine;

public class AddressableAssetPrefab : MonoBehaviour, IClient
{
    private Hash128 _assetRuntimeKey;
    private string _assetDebugName;

    private AssetLoadingManager _assetLoadingManager;

    /// <summary>
    /// Set after the first report so that calling DestroyInstance and then OnDestroy does not
    /// report the same instance twice.
    /// </summary>
    private bool _destructionNotified;

    private void Awake()
    {
        DepInjector.AddClient(this);
    }

    public void SetAssetRuntimeKey(Hash128 runtimeKey, string debugName)
    {
        _assetRuntimeKey = runtimeKey;
        _assetDebugName = debugName;
    }

    private void OnDestroy()
    {
        NotifyDestroyed();
        DepInjector.RemoveClient(this);
    }

    private void NotifyDestroyed()
    {
        if (!_destructionNotified)
        {
            if (_assetRuntimeKey.isValid)
            {
                // If no manager has been mapped yet, or it was removed, the report is skipped but
                // the flag is still set.
                _assetLoadingManager?.NotifyDestroyInst(_assetRuntimeKey, _assetDebugName);
            }

            _destructionNotified = true;
        }
    }

    public void DestroyInstance()
    {
        NotifyDestroyed();

        // Outside play mode the object is removed with DestroyImmediate instead of the deferred
        // Destroy.
        if (Application.isPlaying)
            Destroy(gameObject);
        else
            DestroyImmediate(gameObject);
    }

    public void NewProviderAvailable(IProvider newProvider)
    {
        DepInjector.MapProvider(newProvider, ref _assetLoadingManager);
    }
    public void NewProviderFullyInstalled(IProvider provider)
    {
    }
    public void ProviderRemoved(IProvider removeProvider)
    {
        DepInjector.UnmapProvider(removeProvider, ref _assetLoadingManager);
    }
}
