/*
 * Panel of branch buttons whose list index doubles as the MapScreen.BranchSelection value. Show
 * makes it visible and, when navigation is allowed, selects a button and announces it as
 * highlighted. ApplyInput turns a Submit on a button into BranchChosenSignal and a PointerEnter
 * into BranchHighlightedSignal. It also remembers the last pointer-highlighted index for
 * GetDefaultGameUISelectable.
 */
using System.Collections.Generic;
using LansaLix;
using UnityEngine;

public class BranchChoiceUI : MonoBehaviour
{
    public bool Active { get; private set; }
    public Signal<MapScreen.BranchSelection> BranchHighlightedSignal { get; } = new Signal<MapScreen.BranchSelection>();
    public Signal<MapScreen.BranchSelection> BranchChosenSignal { get; } = new Signal<MapScreen.BranchSelection>();
    
    [SerializeField]
    private List<GameUISelectableButton> branchButtons;

    private int lastHighlightedBranch;
    
    public IGameUIComponent GetDefaultGameUISelectable()
    {
        return branchButtons.GetValueOrDefault(lastHighlightedBranch);
    }

    public void Show(MapScreen.BranchSelection branch, bool allowNavigation)
    {
        gameObject.SetActive(true);
        Active = true;
        if (allowNavigation)
        {
            // The requested branch is clamped into the button range, so with three buttons a value
            // of 5 selects index 2. The highlight signal then reports the clamped value, not the
            // requested one.
            var index = Mathf.Clamp((int)branch, 0, branchButtons.Count - 1);
            
            InputManager.Inst.SelectGameUIComponent(branchButtons[index]);
        
            BranchHighlightedSignal.Dispatch((MapScreen.BranchSelection)index);
        }
    }

    public void Hide()
    {
        gameObject.SetActive(false);
        Active = false;
    }
    
    public bool ApplyInput(IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        // A hidden panel consumes no input.
        if (!gameObject.activeSelf || triggeredUI == null)
        {
            return false;
        }

        for (int b = 0; b < branchButtons.Count; b++)
        {
            if (triggeredUI.IsGameUIComponent(branchButtons[b]))
            {
                var choice = (MapScreen.BranchSelection)b;
                switch (triggeredMappingID)
                {
                    case InputManager.Controls.Submit:
                        BranchChosenSignal.Dispatch(choice);
                        return true;
                    case InputManager.Controls.PointerEnter:
                        lastHighlightedBranch = b;
                        BranchHighlightedSignal.Dispatch(choice);
                        return true;
                }
            }
        }

        // False means the input hit none of the buttons or was a control other than Submit or
        // PointerEnter.
        return false;
    }
}
