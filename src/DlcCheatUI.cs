/*
 * Provides a debug panel that forces one DLC on or off and shows its status. The forced state is a
 * static field, so every instance shares it and it outlives the panel; ForceDlcOn and ForceDlcOff
 * expose it to other code. Clicking either button sets that state and refreshes the label and the
 * buttons.
 */
using LansaLix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DlcCheatUI : MonoBehaviour
{
    [SerializeField] private DLC dlc;
    [SerializeField] private TMP_Text statusLabel;
    [SerializeField] private GameUISelectableButton forceOnButton;
    [SerializeField] private GameUISelectableButton forceOffButton;

    private IPlatformServices platformServices;
    
    /// <summary>
    /// In the None state the label reports the platform's real install state.
    /// </summary>
    private static Status status { get; set; } = Status.None;
    public static bool ForceDlcOn => status == Status.ForceDlcOn;
    public static bool ForceDlcOff => status == Status.ForceDlcOff;
    
    
    public void Initialize(IPlatformServices platformServices)
    {
        this.platformServices = platformServices;
        
        Refresh();
    }

    public bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI,  InputManager.Controls triggeredMappingID)
    {
        if (triggeredMappingID == InputManager.Controls.Clicked && triggeredUI != null)
        {
            if (triggeredUI.IsGameUIComponent(forceOnButton))
            {
                SetStatus(Status.ForceDlcOn);
                return true;
            }

            if (triggeredUI.IsGameUIComponent(forceOffButton))
            {
                SetStatus(Status.ForceDlcOff);
                return true;
            }
        }

        return false;
    }
    
    private void SetStatus(Status status)
    {
        DlcCheatUI.status = status;

        Refresh();
    }

    private void Refresh()
    {
        string localized = null;
        // An asterisk marks a forced value; "???" means no platform services were given.
        if (ForceDlcOn)
            localized = "On*";
        else if (ForceDlcOff)
            localized = "Off*";
        else if (platformServices != null)
            localized = platformServices.IsDlcInstalled(dlc) ? "On" : "Off";
        else
            localized = "???";
        
        statusLabel.SetTextSafe(localized);

        // The button for the active forced state is disabled; with None both buttons stay enabled.
        forceOnButton.interactable = !ForceDlcOn;
        forceOffButton.interactable = !ForceDlcOff;
    }
    
    private enum Status
    {
        None,
        ForceDlcOn,
        ForceDlcOff
    }
}
