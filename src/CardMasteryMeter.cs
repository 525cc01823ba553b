/*
 * Shows a row of card slots for a card collection, with tooltips that sum up the counts. Mastered
 * slots come first, then discovered, then undiscovered. Set rebuilds the slots and tooltips and
 * clears any queued change. SetChangeData then queues a range of slot indices and shows them as
 * discovered, and AnimateChangeCoroutine flips each queued slot to mastered, one after another.
 * ShowingFullMastery reads the slots' current states, so its answer includes flips that have
 * already played.
 */
using LansaLix;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// UI that displays discovered and mastered cards
/// </summary>
public class CardMasteryMeter : MonoBehaviour
{
    [SerializeField] private TooltipProviderComponent tooltipProvider = null;
    [SerializeField, LocalizedTextKey] private string discoveredTooltipTitleFormatKey = null;
    [SerializeField, LocalizedTextKey] private string discoveredTooltipDescriptionKey = null;
    [SerializeField, LocalizedTextKey] private string masteredTooltipTitleFormatKey = null;
    [SerializeField, LocalizedTextKey] private string masteredTooltipDescriptionKey = null;

    /// <summary>
    /// Slot views in the same order as the state list built in Set; null until Set runs.
    /// </summary>
    private List<CardMasteryItem> cardItems = null;
    /// <summary>
    /// Slots chosen by SetChangeData for the next animation. Both Set and each SetChangeData call
    /// empty this list.
    /// </summary>
    private List<CardMasteryItem> cardItemsToChange = new List<CardMasteryItem>();

    public void Set(MetagameSaveData.CardCollectionData cardCollectionData)
    {
        List<CardMasteryItem.State> cardItemStates = new List<CardMasteryItem.State>();
        // Example: 2 mastered, 3 discovered and 1 undiscovered give the states M, M, D, D, D, U.
        for (int i = 0; i < cardCollectionData.masteredCards; i++)
        {
            cardItemStates.Add(CardMasteryItem.State.Mastered);
        }
        for (int i = 0; i < cardCollectionData.discoveredCards; i++)
        {
            cardItemStates.Add(CardMasteryItem.State.Discovered);
        }
        for (int i = 0; i < cardCollectionData.undiscoveredCards; i++)
        {
            cardItemStates.Add(CardMasteryItem.State.Undiscovered);
        }

        cardItems = GameObjectUtil.PopulateViewList<CardMasteryItem.State, CardMasteryItem>(this, cardItemStates);

        if (tooltipProvider)
        {
            tooltipProvider.ClearTooltips();

            int totalDiscoveredCards = cardCollectionData.discoveredCards + cardCollectionData.masteredCards;

            // The discovered count includes mastered cards. This tooltip appears only while some
            // cards are found and some are not.
            if (totalDiscoveredCards > 0 && cardCollectionData.undiscoveredCards > 0)
            {
                string title = string.Format(discoveredTooltipTitleFormatKey.Localize(), LocalizationUtil.FormatNumber(totalDiscoveredCards), LocalizationUtil.FormatNumber(cardCollectionData.totalCards));
                tooltipProvider.AddTooltip(new TooltipContent(title, string.Format("<i>{0}</i>", discoveredTooltipDescriptionKey.Localize())));
            }

            // Shown when any card is mastered or no card is left undiscovered, so a fully
            // discovered collection with nothing mastered gets a mastered tooltip reading 0. Both
            // tooltips can appear together.
            if (cardCollectionData.masteredCards > 0 || cardCollectionData.undiscoveredCards == 0)
            {
                string title = string.Format(masteredTooltipTitleFormatKey.Localize(), LocalizationUtil.FormatNumber(cardCollectionData.masteredCards), LocalizationUtil.FormatNumber(cardCollectionData.totalCards));
                tooltipProvider.AddTooltip(new TooltipContent(title, string.Format("<i>{0}</i>", masteredTooltipDescriptionKey.Localize())));
            }
        }

        cardItemsToChange.Clear();
    }

    public void SetChangeData(ChecklistChangeData change)
    {
        cardItemsToChange.Clear();
        if (change != null && cardItems != null)
        {
            // Covers indices oldValue up to newValue minus one, e.g. 2 and 4 give slots 2 and 3.
            // Indices beyond the slot count are skipped.
            for (int i = change.oldValue; i < change.newValue; i++)
            {
                if (i < cardItems.Count)
                {
                    cardItems[i].Set(CardMasteryItem.State.Discovered);
                    cardItemsToChange.Add(cardItems[i]);
                }
            }
        }
    }

    public IEnumerator AnimateChangeCoroutine(BalanceData.ChecklistChangeAnimationTiming timing, Action<Vector3> changeAppliedCallback)
    {
        if (cardItemsToChange.IsNullOrEmpty())
        {
            yield break;
        }

        foreach (CardMasteryItem item in cardItemsToChange)
        {
            // Slots animate one at a time; each waits for the previous flip to finish.
            yield return item.AnimateChangeCoroutine(CardMasteryItem.State.Mastered, timing, changeAppliedCallback);
        }
    }

    public bool ShowingFullMastery()
    {
        // Having no slots counts as not fully mastered.
        if (cardItems.IsNullOrEmpty())
        {
            return false;
        }

        foreach (var item in cardItems)
        {
            if (item.CurrentState != CardMasteryItem.State.Mastered)
            {
                return false;
            }
        }

        return true;
    }
}
