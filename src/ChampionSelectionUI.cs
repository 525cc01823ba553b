/*
 * Manages a row of champion choice buttons for one class and tracks the selected index, a locked
 * flag and an optional card preview tooltip. While locked, only index 0 can be chosen and it is
 * shown as selected, whatever currentIndex holds. Input from a button either selects it, or shows
 * or hides the preview on pointer enter and exit. A selection refreshes the buttons, dispatches
 * championSelectedSignal and shows that champion's cards. Initialize supplies the save manager and
 * SetClass the class data; both are needed before cards can be shown.
 */
using LansaLix;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ChampionSelectionUI : NavigationGroup
{
    [SerializeField] private List<ChampionChoiceButton> championChoiceButtons;
    [SerializeField] private CardsPreviewTooltip cardsPreviewTooltip;
    [SerializeField] private bool isMainClass;
    
    private SaveManager saveManager;
    private RectTransform rectTransform;
    private ClassData classData;

    public Signal<int> championSelectedSignal = new Signal<int>();
    public int currentIndex { get; private set; }
    private bool locked;
    
    
    private List<CardData> cards = new List<CardData>();
    
    private bool showingCards;

    protected override IExplicitNavElement GetPriorityNavigationTarget()
    {
        return championChoiceButtons.GetValueOrDefault(GetDisplayIndex())?.Button;
    }

    public void Initialize(SaveManager saveManager, int index)
    {
        this.saveManager = saveManager;
        rectTransform = GetComponent<RectTransform>();
        SetIndex(index);
    }

    public void SetIndex(int index)
    {
        currentIndex = index;
                
        Refresh();
    }

    public void SetClass(ClassData classData)
    {
        this.classData = classData;
    }

    public bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI,  InputManager.Controls triggeredMappingID)
    {
        ChampionChoiceButton triggeredButton = triggeredUI?.component.GetComponent<ChampionChoiceButton>();
        
        // The result is -1 when the input came from no choice button or from one not in this list.
        int triggeredIndex = triggeredButton ? championChoiceButtons.IndexOf(triggeredButton) : -1;

        if (triggeredIndex > -1)
        {
            switch (triggeredMappingID)
            {
                case InputManager.Controls.PointerEnter:
                    // With navigation input, hovering a button selects it; with a pointer,
                    // hovering only previews its cards.
                    if (InputManager.Inst.currentInputModeUsesNavigation)
                        ActivateIndex(triggeredIndex);
                    else
                        ShowCards(triggeredIndex);
                    
                    return true;
                
                case InputManager.Controls.PointerExit:
                    
                    HideCards();
                    return true;
            }

            // Submit has no case in the switch above, so it reaches this check.
            if (triggeredMappingID == InputManager.Controls.Submit)
            {
                return ActivateIndex(triggeredIndex);
            }
        }
        else if (showingCards && InputManager.IsDirectional(triggeredMappingID))
        {
            HideCards();
        }

        return false;
    }

    private bool ActivateIndex(int index)
    {
        if (CanActivate(index))
        {
            currentIndex = index;
            
            Refresh();
            
            championSelectedSignal.Dispatch(currentIndex);
            
            ShowCards(index);

            return true;
        }

        return false;
    }

    private void ShowCards(int index)
    {
        if (!saveManager || !CanActivate(index)) return;
        
        cards.Clear();
        
        ChampionData championData = classData?.GetChampionData(index);
        if (championData != null && cardsPreviewTooltip != null)
        {
            // Main class previews show the champion card before the starter card; otherwise only
            // the starter card is shown.
            if (isMainClass)
                cards.Add(championData.championCardData);
                            
            cards.Add(championData.starterCardData);
                        
            cardsPreviewTooltip.Show(cards, saveManager, rectTransform);

            showingCards = true;
        }
    }

    private void HideCards()
    {
        cardsPreviewTooltip.OrNull()?.Hide();

        showingCards = false;
    }

    private bool CanActivate(int index)
    {
        // Index 0 is always allowed, so a locked selector still accepts the first champion.
        return index == 0 || !locked;
    }
    
    private int GetDisplayIndex()
    {
        // Example: locked with currentIndex 1 displays index 0, while currentIndex stays 1 and is
        // shown again once unlocked.
        return locked ? 0 : currentIndex;
    }

    private void Refresh()
    {
        var displayIndex = GetDisplayIndex();
        
        for (int i = 0; i < championChoiceButtons.Count; i++)
        {
            championChoiceButtons[i].SetState(i == displayIndex, locked && i > 0);
        }
    }

    public void SetLocked(bool locked, int unlockLevel)
    {
        foreach (var button in championChoiceButtons)
            button.SetUnlockLevel(unlockLevel);        
        
        // The flag is stored before Refresh so that the buttons pick up the new lock state.
        this.locked = locked;
        
        Refresh();
    }
}
