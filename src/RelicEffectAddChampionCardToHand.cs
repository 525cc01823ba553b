/*
 * At the start of the player's turn after drawing, puts a random champion card into the hand, with
 * its upgrades, when the hand is below its size limit and holds no champion. The champion is drawn
 * from a configured pool after removing champions already in the deck. TestEffect makes the choice
 * and stores it in championToAdd, and ApplyEffect uses that stored choice, so TestEffect must run
 * first. ApplyEffect then suspends until the card piles report a change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static CardManager;

public sealed class RelicEffectAddChampionCardToHand : RelicEffectBase, IStartOfPlayerTurnAfterDrawRelicEffect, IRelicGiveCardsEffect
{
    RandomChampionPool cardPool;
    RandomChampionPool.GrantedChampionInfo championToAdd;

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);

        this.cardPool = relicEffectData.GetParamRandomChampionPool();
    }

    public List<CardData> GetAllPossibleCardsGivenByRelic()
    {
        return this.cardPool.GetAllUniqueCards();
    }

    public bool TestEffect(RelicEffectParams relicEffectParams)
    {
        // Cleared on every test so that a pick from an earlier turn is not applied when the
        // conditions now fail.
        this.championToAdd = null;
        if (relicEffectParams.cardManager.GetBelowHandSize() &&
            !DoesHandHaveChampion(relicEffectParams.cardManager))
        {
            this.championToAdd = this.GetChampionToAdd(relicEffectParams.saveManager);
        }

        return this.championToAdd != null;
    }

    public IEnumerator ApplyEffect(RelicEffectParams relicEffectParams)
    {
        if (this.championToAdd != null)
        {
            CardManager cardManager = relicEffectParams.cardManager;

            // The listener is registered before AddCard so that a signal raised during the add is
            // not missed.
            bool pileUpdated = false;

            // listen for card pile changed
            cardManager.cardPilesChangedSignal.AddOnce((_) =>
            {
                pileUpdated = true;
            });

            // Add the card;
            AddCardUpgradingInfo addCardInfo = new AddCardUpgradingInfo();
            foreach (CardUpgradeData upgradeData in this.championToAdd.upgrades)
            {
                addCardInfo.upgradeDatas.Add(upgradeData);
            }

            var addedCard = cardManager.AddCard(this.championToAdd.championCard, CardPile.HandPile, 1, 1, true, false, addCardInfo);

            // A null result means no pile change will be signalled, so the flag is set here;
            // without it the WaitUntil below would never finish.
            if (addedCard == null)
            {
                pileUpdated = true;
            }

            // wait for pile change
            yield return new WaitUntil(() => { return pileUpdated; });
        }
    }

    bool DoesHandHaveChampion(CardManager cardManager)
    {
        foreach (var card in cardManager.GetHand())
        {
            if (card.IsChampionCard())
            {
                return true;
            }
        }

        return false;
    }

    List<CardData> GetCurrentChampionCards(SaveManager saveManager)
    {
        List<CardData> carDatadList = new List<CardData>();
        // Each champion in the saved deck is looked up by its ID, so the result holds CardData
        // that can be compared against pool entries by reference.
        foreach (var card in saveManager.GetDeckState())
        {
            if(card.IsChampionCard())
            {
                var cardData = saveManager.GetAllGameData().FindCardData(card.GetCardDataID());
                carDatadList.Add(cardData);
            }
        }

        return carDatadList;
    }

    RandomChampionPool.GrantedChampionInfo GetChampionToAdd(SaveManager saveManager)
    {
        // Without a pool there is nothing to pick, so TestEffect reports false.
        if (this.cardPool == null)
        {
            return null;
        }

        var allChampions = this.cardPool.GetAllChampions();

        // Remove champions already in our deck
        List<CardData> currentDeckToChampions = GetCurrentChampionCards(saveManager);
        foreach (CardData card in currentDeckToChampions)
        {
            // Removes every pool entry that matches a deck champion. For example, a pool of 3 with
            // 1 already in the deck leaves 2 candidates.
            allChampions.RemoveAll((RandomChampionPool.GrantedChampionInfo championInfo) => {
                return championInfo.championCard == card;
            });
        }

        // Return a Random Card From the Pool
        if (allChampions.Count > 0)
        {
            // The list is shuffled with the battle RNG and the first entry is taken, which amounts
            // to a random pick among the remaining candidates.
            allChampions.Shuffle(RngId.Battle);
            return allChampions[0];
        }

        return null;
    }
}
