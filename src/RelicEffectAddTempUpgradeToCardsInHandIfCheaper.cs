/*
 * When a card of the configured type is played, gives a temporary upgrade to each hand card of
 * that type that costs strictly less than the played card and passes every upgrade filter.
 * TestCardPlayed gathers the candidates into cardsToUpgrade, and OnCardPlayed upgrades them, so
 * the test has to run first. Upgraded cards are tracked in upgradedCards. The upgrade is taken off
 * when such a card is discarded, or at end of turn before the hand discard, whichever comes first.
 */
using System.Collections;
using System.Collections.Generic;

public sealed class RelicEffectAddTempUpgradeToCardsInHandIfCheaper : RelicEffectBase, ICardPlayedRelicEffect,
    IOnDiscardNoConditionsRelicEffect, IEndTurnPreHandDiscardRelicEffect
{
    /// <summary>
    /// Filled by TestCardPlayed and read by OnCardPlayed. It holds only the candidates for the most
    /// recently tested played card.
    /// </summary>
    private List<CardState> cardsToUpgrade = new List<CardState>(5);
    /// <summary>
    /// Holds the cards this relic upgraded whose upgrade has not yet been removed. The end-of-turn
    /// and discard handlers use it so they only touch upgrades this relic added.
    /// </summary>
    private List<CardState> upgradedCards = new List<CardState>(5);
    /// <summary>
    /// One upgrade state is shared by every upgraded card. It is the value passed to HasUpgrade and
    /// RemoveUpgrade when the upgrade is checked or taken off.
    /// </summary>
    private CardUpgradeState upgradeState = new CardUpgradeState();
    private CardType cardType = CardType.Invalid;

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        cardType = relicEffectData.GetParamCardType();
        upgradeState.Setup(relicEffectData.GetParamCardUpgradeData());
    }

    public bool TestCardPlayed(CardPlayedRelicEffectParams relicEffectParams)
    {
        // With CardType.Invalid, any played card passes this check.
        if (cardType != CardType.Invalid && relicEffectParams.cardState.GetCardType() != cardType)
        {
            return false;
        }

        cardsToUpgrade.Clear();

        // This is the stat of the card that just got played
        int playedCardCost = 0;
        // For cards that consume all remaining energy, the unmodified played cost is read from
        // card statistics instead of from GetCost.
        if (relicEffectParams.cardState.IsConsumeRemainingEnergyCostType())
        {
            CardStatistics.StatValueData statValueData = new CardStatistics.StatValueData
            {
                cardState = relicEffectParams.cardState,
                trackedValue = CardStatistics.TrackedValueType.UnmodifiedPlayedCost
            };
            playedCardCost = relicEffectParams.cardStatistics.GetStatValue(statValueData);
        }
        else
        {
            playedCardCost = relicEffectParams.cardState.GetCost(relicEffectParams.cardStatistics, relicEffectParams.monsterManager,
                relicEffectParams.heroManager);
        }

        foreach (CardState item in relicEffectParams.cardManager.GetHand(false))
        {
            // Hand cards that consume remaining energy keep 99, so they qualify only if the played
            // card cost more than 99.
            int handCardCost = 99;
            if (!item.IsConsumeRemainingEnergyCostType())
            {
                handCardCost = item.GetCost(relicEffectParams.cardStatistics, relicEffectParams.monsterManager,
                    relicEffectParams.heroManager);
            }

            // The cost must be strictly lower: with a played cost of 3, a hand card costing 2
            // qualifies and one costing 3 does not.
            if (handCardCost < playedCardCost && item.GetCardType() == cardType)
            {
                bool failedFilter = false;
                foreach (CardUpgradeMaskData filter in upgradeState.GetFilters())
                {
                    if (!filter.FilterCard(item, relicEffectParams.relicManager))
                    {
                        failedFilter = true;
                        break;
                    }
                }

                // Needs to pass all filters
                if (!failedFilter)
                {
                    cardsToUpgrade.Add(item);
                }
            }
        }

        // False means OnCardPlayed is not expected to run for this play.
        return cardsToUpgrade.Count > 0;
    }

    public System.Collections.IEnumerator OnCardPlayed(CardPlayedRelicEffectParams relicEffectParams)
    {
        NotifyRelicTriggered(relicEffectParams.relicManager);

        foreach (CardState item in cardsToUpgrade)
        {
            CardAnimator.CardUpgradeAnimationInfo info = new CardAnimator.CardUpgradeAnimationInfo(item, upgradeState,
                CardPile.None, CardPile.DeckPileTop, 1, 1);
            CardAnimator.DoAddRecentCardUpgrade.Dispatch(info);

            item.GetTemporaryCardStateModifiers().AddUpgrade(upgradeState);
            upgradedCards.Add(item);
        }

        yield break;
    }

    public bool TestEffect(EndTurnPreHandDiscardRelicEffectParams relicEffectParams)
    {
        foreach (CardState item in relicEffectParams.cardManager.GetHand(false))
        {
            // Both checks must hold: the card carries this upgrade and this relic is the one that
            // added it.
            if (item.GetTemporaryCardStateModifiers().HasUpgrade(upgradeState) && upgradedCards.Contains(item))
            {
                return true;
            }
        }
        return false;
    }

    public System.Collections.IEnumerator ApplyEffect(EndTurnPreHandDiscardRelicEffectParams relicEffectParams)
    {
        foreach (CardState item in relicEffectParams.cardManager.GetHand(false))
        {
            if (item.GetTemporaryCardStateModifiers().HasUpgrade(upgradeState) && upgradedCards.Contains(item))
            {
                item.GetTemporaryCardStateModifiers().RemoveUpgrade(upgradeState);
                // The loop runs over the hand, so removing from upgradedCards here does not
                // disturb it.
                upgradedCards.Remove(item);
            }
        }
        yield break;
    }

    public bool TestOnCardDiscarded(CardDiscardedRelicEffectParams relicEffectParams)
    {
        // Only discards of cards recorded in upgradedCards lead to OnCardDiscarded.
        return upgradedCards.Contains(relicEffectParams.discardCardParams.discardCard);
    }

    public System.Collections.IEnumerator OnCardDiscarded(CardDiscardedRelicEffectParams relicEffectParams)
    {
        relicEffectParams.discardCardParams.discardCard.GetTemporaryCardStateModifiers().RemoveUpgrade(upgradeState);
        upgradedCards.Remove(relicEffectParams.discardCardParams.discardCard);
        yield break;
    }
}
