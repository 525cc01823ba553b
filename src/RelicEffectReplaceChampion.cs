/*
 * While the starter deck is purged, the deck's champion card is swapped for a random champion from
 * a configured card pool, leaving out any linked to the run's main class or subclass.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public sealed class RelicEffectReplaceChampion : RelicEffectBase, IPurgeDeckRelicEffect
{
    private List<CardData> championCards;
    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        // The pool's choices are read once. PurgeStarterDeck then replaces this field with a
        // filtered list and shuffles that list in place.
        championCards = relicEffectData.GetParamCardPool().GetAllChoices();
    }

    public void PurgeStarterDeck(RelicEffectParams relicEffectParams)
    {
        SaveManager saveManager = relicEffectParams.saveManager;
        ClassData primaryClass = saveManager.GetMainClass();
        ClassData secondaryClass = saveManager.GetSubClass();
        
        // remove just in case champion is the other class for some reason
        championCards = championCards.Where(c => c.GetLinkedClass() != primaryClass && c.GetLinkedClass() != secondaryClass).ToList();
        
        List<CardState> stateDeck = saveManager.GetDeckState();
        
        // Walks the deck from the end so RemoveAt does not shift unvisited entries. Only the first
        // champion found is replaced, then the loop stops. The replacement is the first entry
        // after a shuffle with RngId.SetupRun.
        for(int i = stateDeck.Count -1 ; i >= 0 ; i--)
        {
            if(stateDeck[i].IsChampionCard())
            {
                stateDeck.RemoveAt(i);
                championCards.Shuffle(RngId.SetupRun);
                saveManager.AddCardToDeck(championCards[0]);
                break;
            }
        }
    }
}
