/*
 * Applies a configured card upgrade to each discarded card of a set type. OnCardDiscarded first
 * dispatches the upgrade animation through CardAnimator, then adds the upgrade to the card's
 * temporary modifiers.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix;

public sealed class RelicEffectEnhanceOnCardDiscarded : RelicEffectBase, IOnDiscardRelicEffect
{
    CardUpgradeData upgradeData;
    CardType filterCardType;

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        upgradeData = relicEffectData.GetParamCardUpgradeData();
        this.filterCardType = relicEffectData.GetParamCardType();
    }

    public bool TestOnCardDiscarded(CardDiscardedRelicEffectParams relicEffectParams)
    {
        // This is an exact type match; no wildcard value is handled.
        return relicEffectParams.discardCardParams.discardCard.GetCardType() == filterCardType;
    }

    public IEnumerator OnCardDiscarded(CardDiscardedRelicEffectParams relicEffectParams)
    {
        NotifyRelicTriggered(relicEffectParams.relicManager);

        // A fresh upgrade state is built from the shared data on every discard, so each card
        // receives its own upgrade object.
        var upgradeState = new CardUpgradeState();
        upgradeState.Setup(upgradeData);

        // The animation info names the discarded card and the new upgrade, with CardPile.None as
        // the source pile and CardPile.DeckPileTop as the destination.
        var upgradeInfo = new CardAnimator.CardUpgradeAnimationInfo(relicEffectParams.discardCardParams.discardCard,
            upgradeState,
            CardPile.None,
            CardPile.DeckPileTop,
            cardUpgradedIndex: 1,
            1);

        CardAnimator.DoAddRecentCardUpgrade.Dispatch(upgradeInfo);

        relicEffectParams.discardCardParams.discardCard.GetTemporaryCardStateModifiers().AddUpgrade(upgradeState);
        yield break;
    }
}
