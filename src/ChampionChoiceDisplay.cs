/*
 * Shows one champion choice as an icon picked by index and previews that champion's cards in a
 * tooltip while the pointer hovers over it. Initialize stores the save manager and RectTransform
 * and sets the index. SetClass supplies the class whose champion at currentIndex is looked up when
 * ApplyScreenInput sees a pointer enter on this display, and a pointer exit hides the tooltip.
 */
using System.Collections.Generic;
using LansaLix;
using TMPro;
using UnityEngine;

public class ChampionChoiceDisplay : MonoBehaviour, IGameUISubComponent
{
    [SerializeField] private SpriteSwapper icon;
    [SerializeField] private CardsPreviewTooltip cardsPreviewTooltip;
    [SerializeField] private bool isMainClass;

    private SaveManager saveManager;
    private RectTransform rectTransform;
    private int currentIndex;
    private ClassData classData;

    public void Initialize(SaveManager saveManager, int index)
    {
        this.saveManager = saveManager;
        this.rectTransform = GetComponent<RectTransform>();

        SetIndex(index);
    }

    public void SetIndex(int index)
    {
        currentIndex = index;
        // The same index picks both the sprite and, later, the champion data shown on hover.
        icon.SetSprite(index);
    }

    public void SetClass(ClassData classData)
    {
        this.classData = classData;
    }

    public bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        // Only input aimed at this display is handled; input for anything else returns false.
        if(triggeredUI != null && triggeredUI.GetUISubComponent<ChampionChoiceDisplay>() == this)
        {
            switch(triggeredMappingID)
            {
                case InputManager.Controls.PointerEnter:
                {
                    // Before Initialize there is no save manager, so hover is still consumed but
                    // no cards are shown.
                    if(saveManager != null)
                    {
                        ShowCards();
                    }
                    return true;
                }

                case InputManager.Controls.PointerExit:
                {
                    cardsPreviewTooltip.OrNull()?.Hide();
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Reused and cleared on each ShowCards, so the tooltip receives the same list instance every
    /// time.
    /// </summary>
    private List<CardData> cards = new List<CardData>();

    private void ShowCards()
    {
        cards.Clear();
        var championData = classData?.GetChampionData(currentIndex);
        if(championData != null && cardsPreviewTooltip != null)
        {
            // The main class shows the champion card ahead of the starter card; a subclass shows
            // only the starter card.
            if(isMainClass)
            {
                cards.Add(championData.championCardData);
            }
            cards.Add(championData.starterCardData);

            cardsPreviewTooltip.Show(cards, saveManager, rectTransform);
        }
    }
}
