/*
 * Tracks at most one hovered draftable UI element, driven by the pointer enter and exit inputs
 * passed to ApplyScreenInput. Entering a new element first resets the previous one through
 * ResetFocusedUI and then stores the new one in focusedUI. A card element is also focused in the
 * card layout group and switches the cursor to the examine style. Its content is enlarged to 1.2
 * when the large UI scale preference is on. Reset undoes the card focus, restores the default
 * cursor and sets the content scale back to 1.
 */
using System.Collections.Generic;
using LansaLix;
using UnityEngine;

public class CardTooltipHelper : MonoBehaviour
{
    [SerializeField] LayoutGroupReplacementElement cardLayoutGroup;
    [SerializeField] bool ignoreLargeUIScale;
    /// <summary>
    /// Elements whose contentTransform is listed here still get focus and card handling, but are
    /// never scaled up.
    /// </summary>
    [SerializeField] List<Transform> ignorableElements = new List<Transform>();
    
    private IDraftableUI focusedUI;
    
    public void EnableCardLayoutGroup()
    {
        cardLayoutGroup.OrNull()?.EnableLayoutGroup();
    }
	
    public void ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
        InputManager.Controls mappingID = (InputManager.Controls)mapping.GetID();
        switch (mappingID)
        {
            case InputManager.Controls.PointerEnter:
                IDraftableUI newHoverAbleUI = triggeredUI?.GetUISubComponent<IDraftableUI>();
                if (newHoverAbleUI != null)
                    SetFocusedUI(newHoverAbleUI);
                break;
            case InputManager.Controls.PointerExit:
                var oldHoverableUI = triggeredUI?.GetUISubComponent<IDraftableUI>();
                // Exiting any draftable element clears the current focus, whichever element
                // currently holds it.
                if (oldHoverableUI != null)
                    ResetFocusedUI();
                break;
        }
    }

    private void SetFocusedUI(IDraftableUI ui)
    {
        // Re-entering the element that already has focus returns early, so its scale and cursor
        // are not reset and then reapplied.
        if (ui == focusedUI)
            return;

        ResetFocusedUI();

        if (ui != null)
        {
            focusedUI = ui;
            if (ui is CardUI cardUI)
            {
                UIScreen.FocusCardInLayoutGroup(cardUI, cardLayoutGroup, CardTooltipContainer.LoreTooltipSetting.Preferences, false);
                InputManager.cursorStyleRequest.Dispatch(InputManager.CursorStyle.Examine);
            }

            // This return skips only the scaling step; focusedUI is already set, so a later reset
            // still sets the scale back to 1.
            if (ignorableElements.Contains(ui.contentTransform))
                return;

            if (!ignoreLargeUIScale && PreferencesManager.Instance.UseLargeUIScale())
                ui.contentTransform.SetScale(1.2f, 1.2f);
        }
    }

    public void ResetFocusedUI()
    {
        if (focusedUI != null)
        {
            if (focusedUI is CardUI cardUI)
            {
                cardUI.ResetFocus();
                InputManager.cursorStyleRequest.Dispatch(InputManager.CursorStyle.Default);
            }
                
            // Scale is set to 1 for every focused element, including ignorable ones that were
            // never enlarged.
            focusedUI.contentTransform.SetScale(1f, 1f);
            focusedUI = null;
        }
    }
}
