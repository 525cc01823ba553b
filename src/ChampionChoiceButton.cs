/*
 * Wraps one champion choice button. It maps the activated and locked flags onto the button state,
 * an icon color swap and a locked tooltip, which is filled from an unlock level and enabled only
 * while locked.
 */
using UnityEngine;

public class ChampionChoiceButton : MonoBehaviour
{
    [SerializeField] private LansaLix.GameUISelectableButton button;
    [SerializeField] private LansaLix.ColorSwapper iconColorSwapper;
    
    [Space]
    [SerializeField] private TooltipProviderComponent lockedTooltipProvider;
    [SerializeField, LocalizedTextKey] private string lockedTooltipTitleKey;
    [SerializeField, LocalizedTextKey] private string lockedTooltipFormatKey;

    public LansaLix.GameUISelectableButton Button => button;

    public void SetUnlockLevel(int unlockLevel)
    {
        lockedTooltipProvider.OrNull()?.SetTooltipLocalized(
            lockedTooltipTitleKey.Localize(), 
            LocalizationUtil.LocalizeWithNumberPlural(lockedTooltipFormatKey, unlockLevel)
        );
    }

    public void SetState(bool activated, bool locked)
    {
        // Locked wins over activated: a locked button shows Locked, and its icon keeps the normal
        // color even when activated is true.
        if (locked)
            button.SetState(LansaLix.GameUISelectableButton.State.Locked);
        else
            button.SetState(activated ? LansaLix.GameUISelectableButton.State.Activated : LansaLix.GameUISelectableButton.State.Enabled);        
        
        iconColorSwapper.SetAlternativeColor(activated && !locked);
        
        if (lockedTooltipProvider)
            lockedTooltipProvider.enabled = locked;
    }
}
