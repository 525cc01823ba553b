/*
 * Drives a two-position toggle that picks between a class's first champion (index 0) and its
 * alternate (index 1). A Submit on the toggle button flips the index through SetIndex, which
 * refreshes the toggle and the exile icon, and then dispatches the new index on
 * championSelectedSignal; calling SetIndex directly does not dispatch. SetLocked separately shows
 * or hides the locked and unlocked visuals, turns off a sibling card preview trigger while locked,
 * and fills the locked tooltip from the unlock level.
 */
using System.Collections.Generic;
using DG.Tweening;
using LansaLix;
using UnityEngine;

public class AlternateChampionToggle : MonoBehaviour
{
    [SerializeField] private GameUISelectableToggle toggleButton;
    [SerializeField] private bool alternateChampionOnRight;
    [SerializeField] private ColorSwapper exileIcon;

    [Space]
    [SerializeField] private TooltipProviderComponent lockedTooltipProvider;
    [SerializeField] private GameObject lockedRoot;
    [SerializeField] private List<GameObject> showWhenUnlocked;

    [Space]
    [SerializeField, LocalizedTextKey] private string lockedTooltipTitleKey;
    [SerializeField, LocalizedTextKey] private string lockedTooltipFormatKey;

    private ClassCardPreviewTrigger cardPreviewTrigger;

    public Signal<int> championSelectedSignal = new Signal<int>();
    public int currentIndex { get; private set; }
    
    public void SetLocked(bool locked, int unlockLevel)
    {
        lockedRoot.SetActive(locked);
        foreach (var go in showWhenUnlocked) go.SetActive(!locked);

        // Looks up the sibling trigger once and caches it; the object may have none, so the
        // enabled change is guarded.
        cardPreviewTrigger = cardPreviewTrigger ?? GetComponent<ClassCardPreviewTrigger>();
        if (cardPreviewTrigger)
            cardPreviewTrigger.enabled = !locked;

        if (locked)
        {
            lockedTooltipProvider.SetTooltipLocalized(
                lockedTooltipTitleKey.Localize(), 
                LocalizationUtil.LocalizeWithNumberPlural(lockedTooltipFormatKey, unlockLevel)
            );
        }
    }

    public void SetIndex(int index)
    {
        currentIndex = index;
                        
        Refresh();
    }

    public bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI,  InputManager.Controls triggeredMappingID)
    {
        if (triggeredMappingID == InputManager.Controls.Submit &&
            triggeredUI != null && triggeredUI.IsGameUIComponent(toggleButton))
        {
            // 1 - currentIndex swaps the pair, so 0 becomes 1 and 1 becomes 0.
            SetIndex(1 - currentIndex);
            championSelectedSignal.Dispatch(currentIndex);
            return true;
        }

        return false;
    }

    private void Refresh()
    {
		var isAlternateChampion = currentIndex > 0;
        // Example: alternate champion (index 1) with alternateChampionOnRight false gives isOn
        // true, and with it true gives isOn false.
        toggleButton.isOn = isAlternateChampion ^ alternateChampionOnRight;

        exileIcon.SetAlternativeColor(isAlternateChampion);
    }
}
