/*
 * Advertises a DLC with a button that opens the platform's store page for it. The banner is shown
 * only when four things hold: the DLC is not installed, it can be bought, the platform allows DLC
 * adverts, and the caller has not hidden the banner. Refresh reruns on every platform ownership
 * change and on SetVisible. Afterwards, the screen manager supplied through dependency injection
 * reselects its default object, because the banner may have just appeared or disappeared.
 */
using LansaLix;
using UnityEngine;
using UnityEngine.UI;

public class DLCBanner : MonoBehaviour, IClient
{
    [SerializeField]
    private DLC dlc = DLC.Hellforged;

    [SerializeField]
    private GameUISelectableButton button = null;

    private ScreenManager screenManager = null;

    private bool isVisible = true;

    private void Start()
    {
        // The subscription made here is removed in OnDestroy, so a destroyed banner is no longer
        // refreshed.
        DepInjector.AddClient(this);
        AppManager.PlatformServices.DlcOwnershipChanged += Refresh;
    }

    private void OnDestroy()
    {
        DepInjector.RemoveClient(this);
        AppManager.PlatformServices.DlcOwnershipChanged -= Refresh;
    }

    public void Initialize()
    {
        Refresh();
    }

    public void SetVisible(bool isVisible)
    {
        this.isVisible = isVisible;
        Refresh();
    }

    public bool ApplyScreenInput(IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        // An inactive banner ignores input and returns false, leaving the input for other
        // handlers.
        if (gameObject.activeInHierarchy && button.TryTrigger(triggeredUI, triggeredMappingID))
        {
            // Direct to platform-specific store
            AppManager.PlatformServices.TryShowDlcInfo(dlc);
            return true;
        }

        return false;
    }

    void Refresh()
    {
        var isInstalled = AppManager.PlatformServices.IsDlcInstalled(dlc);
        var isContentAvailable = AppManager.PlatformServices.IsDlcAvailableToBuy(dlc);
        var isFeatureAllowed = AppManager.PlatformServices.SupportsFeature(PlatformFeature.ShowDlcAdvertisement);
        // All four conditions must hold; for example, an owned-but-uninstalled DLC that is still
        // for sale shows the banner if adverts are allowed and it is visible.
        gameObject.SetActive(isVisible && !isInstalled && isContentAvailable && isFeatureAllowed);

        // The screen manager stays null until a provider for it is mapped, so early refreshes skip
        // reselection.
        screenManager?.SelectDefaultGameObject();
    }

    public void NewProviderAvailable(IProvider newProvider)
    {
        // Fills screenManager from the provider; the matching unmap below clears it when that
        // provider is removed.
        DepInjector.MapProvider(newProvider, ref screenManager);
    }

    public void ProviderRemoved(IProvider removeProvider)
    {
        DepInjector.UnmapProvider(removeProvider, ref screenManager);
    }

    public void NewProviderFullyInstalled(IProvider newProvider)
    {
    }
}
