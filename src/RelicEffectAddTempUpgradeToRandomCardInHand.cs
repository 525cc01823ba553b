/*
 * When a card of the configured type is played, gives a temporary upgrade to at most
 * numCardsToUpgrade randomly chosen hand cards that pass every upgrade filter. TestCardPlayed
 * builds and trims the candidate list. OnCardPlayed upgrades and records those cards, so the test
 * must run first. The discard handlers remove the upgrade from a recorded card once it is
 * discarded.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix.Logging;

public sealed class RelicEffectAddTempUpgradeToRandomCardInHand : RelicEffectBase, ICardPlayedRelicEffect,
    IOnDiscardNoConditionsRelicEffect
{
    private List<CardState> cardsToUpgrade = new List<CardState>(5);
    private List<CardState> upgradedCards = new List<CardState>(5);
    private int numCardsToUpgrade;
    private CardUpgradeState upgradeState = new CardUpgradeState();
    private CardType cardType = CardType.Invalid;

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        cardType = relicEffectData.GetParamCardType();
        // The int parameter caps how many hand cards get the upgrade for each played card.
        numCardsToUpgrade = relicEffectData.GetParamInt();
        upgradeState.Setup(relicEffectData.GetParamCardUpgradeData());
    }

    public bool TestCardPlayed(CardPlayedRelicEffectParams relicEffectParams)
    {
        if (cardType != CardType.Invalid && relicEffectParams.cardState.GetCardType() != cardType)
        {
            return false;
        }

        cardsToUpgrade.Clear();

        List<CardState> hand = relicEffectParams.cardManager.GetHand(false);
        foreach (CardState item in hand)
        {
            // Check the filters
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

        // Trimming happens only when more cards qualify than the cap. With 5 eligible and a cap of
        // 2, the list is shuffled and RemoveRange(2, 3) keeps two at random. With 2 eligible and a
        // cap of 2, both are kept without a shuffle. A cap of 0 removes every candidate, and the
        // test then fails.
        if (numCardsToUpgrade < cardsToUpgrade.Count)
        {
            // The list is shuffled with the battle random stream before cutting, so the kept cards
            // are a random pick.
            cardsToUpgrade.Shuffle(RngId.Battle);
            cardsToUpgrade.RemoveRange(numCardsToUpgrade, cardsToUpgrade.Count - numCardsToUpgrade);
            Log.Assert(cardsToUpgrade.Count == numCardsToUpgrade, LogGroups.Gameplay);
        }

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
            // Recorded so the discard handlers only remove upgrades this relic added.
            upgradedCards.Add(item);
        }

        yield break;
    }

    public bool TestOnCardDiscarded(CardDiscardedRelicEffectParams relicEffectParams)
    {
        return upgradedCards.Contains(relicEffectParams.discardCardParams.discardCard);
    }

    public System.Collections.IEnumerator OnCardDiscarded(CardDiscardedRelicEffectParams relicEffectParams)
    {
        relicEffectParams.discardCardParams.discardCard.GetTemporaryCardStateModifiers().RemoveUpgrade(upgradeState);
        // Removing the card from the list means a later discard of the same card does not trigger
        // the handler again.
        upgradedCards.Remove(relicEffectParams.discardCardParams.discardCard);
        yield break;
    }
}
