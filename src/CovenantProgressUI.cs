/*
 * Shows the covenant header and progress text, and exposes the embedded covenant selector to
 * callers. Initialize reads the highest ascension level from the metagame save: below 1 shows the
 * locked header, otherwise the unlocked one. The label formats that level against a fixed 25, and
 * the selector is set up as editable. Input is forwarded unchanged to the selector.
 */
using LansaLix;
using TMPro;
using UnityEngine;

public class CovenantProgressUI : MonoBehaviour
{
    [SerializeField] private TMP_Text progressLabel = default;
    [SerializeField] private CovenantSelectionUI covenantSelectionUI = default;
    [SerializeField] private GameObject lockedHeaderRoot = default;
    [SerializeField] private GameObject unlockedHeaderRoot = default;

    [Space]
    [SerializeField, LocalizedTextKey] private string progressFormatKey = default;

    public CovenantSelectionUI SelectionUI => covenantSelectionUI;

    public void Initialize(SaveManager saveManager)
    {
        int maxAscensionLevel = saveManager.GetMetagameSave().GetMaxAscensionLevel(includePostMaxLevelVictory: false);
        bool isLocked = maxAscensionLevel < 1;

        lockedHeaderRoot.SetActive(isLocked);
        unlockedHeaderRoot.SetActive(!isLocked);

        RefreshProgressLabel(maxAscensionLevel);

        covenantSelectionUI.Initialize(saveManager, editable: true);
    }

    public bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        return covenantSelectionUI.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID);
    }

    private void RefreshProgressLabel(int level)
    {
        // The label is optional; without one, nothing is formatted.
        TMP_Text progressLabel = this.progressLabel.OrNull();
        if (progressLabel == null)
        {
            return;
        }

        progressLabel.SetTextSafe(string.Format(progressFormatKey.Localize(),
            LocalizationUtil.FormatNumber(level), LocalizationUtil.FormatNumber(25)));
    }
}
