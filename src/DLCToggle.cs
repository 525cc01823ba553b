using LansaLix;
using UnityEngine;

/// <summary>
/// Main menu switch that turns one installed DLC on or off for the runs the player starts. It is
/// shown only while visible and while the DLC is installed; the choice is kept in the metagame
/// save through SaveManager.SetDLCEnabled.
/// </summary>
public class DLCToggle : MonoBehaviour
{
    [SerializeField]
    private DLC dlc = DLC.Hellforged;

    [SerializeField]
    private GameUISelectableToggle toggle = null;

    private SaveManager saveManager;

    private bool isVisible = true;

    private void OnDestroy()
    {
        if (saveManager != null)
        {
            saveManager.enabledDlcChangedSignal.RemoveListener(Refresh);
            AppManager.PlatformServices.DlcOwnershipChanged -= Refresh;
        }
    }

    /// <summary>
    /// Binds the toggle to the save. Enabled-DLC and ownership changes refresh it from then on.
    /// </summary>
    public void Initialize(SaveManager saveManager)
    {
        if (this.saveManager != null)
        {
            this.saveManager.enabledDlcChangedSignal.RemoveListener(Refresh);
            AppManager.PlatformServices.DlcOwnershipChanged -= Refresh;
        }
        this.saveManager = saveManager;
        saveManager.enabledDlcChangedSignal.AddListener(Refresh);
        AppManager.PlatformServices.DlcOwnershipChanged += Refresh;
        Refresh();
    }

    public void SetVisible(bool isVisible)
    {
        this.isVisible = isVisible;
        Refresh();
    }

    public void SetInteractable(bool interactable)
    {
        if (toggle != null)
        {
            toggle.interactable = interactable;
        }
    }

    /// <summary>
    /// Flips the DLC when its toggle is triggered. Returns false, leaving the input to others,
    /// while the toggle is hidden or was not the triggered element.
    /// </summary>
    public bool ApplyScreenInput(IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        if (saveManager == null || toggle == null || !gameObject.activeInHierarchy)
        {
            return false;
        }
        if (!toggle.TryTrigger(triggeredUI, triggeredMappingID))
        {
            return false;
        }

        bool enable = toggle.Toggle();
        // Dispatches enabledDlcChangedSignal, which brings the toggle back in line with the save.
        saveManager.SetDLCEnabled(dlc, enable);
        return true;
    }

    private void Refresh()
    {
        bool isInstalled = AppManager.PlatformServices.IsDlcInstalled(dlc);
        gameObject.SetActive(isVisible && isInstalled);
        if (saveManager != null && toggle != null)
        {
            toggle.isOn = saveManager.IsDlcAvailableWhenStartingRun(dlc);
        }
    }
}
