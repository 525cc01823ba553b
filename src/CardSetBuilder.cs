/*
 * Builds a card list by running each configured card pull in order and appending its cards to the
 * caller's list. Cards from pulls flagged for run-start showcase are also copied into an optional
 * second list.
 */
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;
using LansaLix.Loading;
using UnityEngine;

[CreateAssetMenu(fileName = "CardSetBuilder", menuName = "Hades/CardSetBuilder", order = 2007)] 
public class CardSetBuilder : ScriptableObject
{
    [SerializeField] private List<CardPull> paramCardPulls;

    public void CollectCards(List<CardData> collectedCards, SaveManager saveManager, List<CardData> showcaseCards = null)
    {
        // Without any configured pulls, it logs an error and returns, adding nothing.
        if (paramCardPulls.IsNullOrEmpty())
        {
            Log.Error(LogGroups.Gameplay, $"Card set builder must have parameter card pulls, skipping building card set for - '{this.name}'");
            return;
        }
        
        List<CardData> tempCollectedCards = new List<CardData>();
        foreach (CardPull paramCardPull in paramCardPulls)
        {
            if (paramCardPull == null)
            {
                continue;
            }
            
            // Cleared on each pass so the showcase copy holds only this pull's cards, not earlier
            // pulls' cards.
            tempCollectedCards.Clear();
            paramCardPull.CollectCards(tempCollectedCards, saveManager);
            collectedCards.AddRange(tempCollectedCards);

            // A null showcase list skips copying; the cards still stay in collectedCards.
            if (paramCardPull.ShowcaseAtRunStart && showcaseCards != null)
                showcaseCards.AddRange(tempCollectedCards);
        }
    }
        
}
