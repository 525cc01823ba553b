/*
 * When a trait is added to a card, compares it with the configured trigger traits by trait state
 * name. On a match, the card gets a new temporary upgrade built from the configured upgrade data,
 * which can be marked for removal on discard. The upgrade animation is dispatched, the body text
 * rebuilt, the hand card refreshed and the relic notified.
 */
using System.Collections.Generic;

public class RelicEffectApplyCardUpgradeOnCardTraitAdded : RelicEffectBase, IOnCardTraitAddedRelicEffect
{
    private List<CardTraitData> triggerOnTraits;
    private CardUpgradeData cardUpgradeData;
    private bool removeOnDiscard;

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        triggerOnTraits = relicEffectData.GetTraits();
        cardUpgradeData = relicEffectData.GetParamCardUpgradeData();
        removeOnDiscard = relicEffectData.GetParamBool();
    }

    public void OnCardTraitAdded(OnCardTraitAddedRelicEffectParams relicEffectParams)
    {
        foreach(CardTraitData cardTraitData in triggerOnTraits) 
        {
            // Matching is by trait state name, not by data instance.
            if(relicEffectParams.cardTraitData.GetTraitStateName() == cardTraitData.GetTraitStateName())
            {
                CardStateModifiers stateModifiers = relicEffectParams.cardState.GetTemporaryCardStateModifiers();
                CardUpgradeState upgrade = new CardUpgradeState();
                upgrade.Setup(cardUpgradeData);
                // The bool parameter decides whether this upgrade is removed when the card is
                // discarded.
                upgrade.SetRemoveOnDiscard(removeOnDiscard);

                CardAnimator.CardUpgradeAnimationInfo info = new CardAnimator.CardUpgradeAnimationInfo(relicEffectParams.cardState, upgrade, CardPile.None, CardPile.DeckPileTop, 1, 1);
                CardAnimator.DoAddRecentCardUpgrade.Dispatch(info);

                stateModifiers.AddUpgrade(upgrade);
                relicEffectParams.cardState.UpdateCardBodyText();
                // cardManager may be null, and the refresh is then skipped.
                relicEffectParams.cardManager?.RefreshCardInHand(relicEffectParams.cardState);

                NotifyRelicTriggered(relicEffectParams.relicManager);
                // Returns after the first match, so at most one upgrade is added per added trait,
                // even if the list repeats a trait.
                return;
            }
        }
    }
}
