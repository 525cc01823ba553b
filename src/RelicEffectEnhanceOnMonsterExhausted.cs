/*
 * Upgrades a monster card when it is discarded after being played, using the same
 * animate-then-apply sequence as the type-filtered discard upgrade. The trigger is the discard
 * event, checked through the discard parameters.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix;

public sealed class RelicEffectEnhanceOnMonsterExhausted : RelicEffectBase, IOnDiscardRelicEffect
{
    CardUpgradeData upgradeData;

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        upgradeData = relicEffectData.GetParamCardUpgradeData();
    }

    public bool TestOnCardDiscarded(CardDiscardedRelicEffectParams relicEffectParams)
    {
		// Both conditions are required: a monster card discarded without being played, or a played
		// non-monster card, is skipped.
		return relicEffectParams.discardCardParams.discardCard.IsMonsterCard() && relicEffectParams.discardCardParams.wasPlayed;
    }

    public IEnumerator OnCardDiscarded(CardDiscardedRelicEffectParams relicEffectParams)
    {
        NotifyRelicTriggered(relicEffectParams.relicManager);

        // A new upgrade state is built on every trigger, so each card receives its own upgrade
        // object rather than a shared one.
        var upgradeState = new CardUpgradeState();
        upgradeState.Setup(upgradeData);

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
