/*
 * Strips configured temporary traits from cards of one card type, never from champion cards.
 * TestCardPlayed decides whether playing a card triggers the effect, checking both the main trait
 * list and an additional trigger list. OnCardPlayed then removes the main-list traits from every
 * qualifying card in hand. HandleSpecialDiscard covers discards caused by a card: it removes a
 * trait from the played card only when both the played and the triggering card qualify for that
 * trait. All three share one qualification test, which can optionally count permanent copies of a
 * trait too.
 */
using UnityEngine;
using System.Collections;
using System;

public class RelicEffectRemoveTempTraitFromHandAfterPlay : RelicEffectBase, ICardPlayedRelicEffect, IDiscardModifierRelicEffect
{
    private CardType _cardType;
    private Team.Type _sourceTeam;
    private System.Collections.Generic.List<CardTraitData> _traits;
    /// <summary>
    /// Read from the excluded-traits parameter, but only used to widen the trigger test. These
    /// traits are never removed.
    /// </summary>
    private System.Collections.Generic.List<CardTraitData> _additionalTriggerTraits;
    private bool _removeIfCardHasNonTempTrait;

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        _cardType = relicEffectData.GetParamCardType();
        _sourceTeam = relicEffectData.GetParamSourceTeam();
        _traits = relicEffectData.GetTraits();
        _additionalTriggerTraits = relicEffectData.GetExcludedTraits();
        _removeIfCardHasNonTempTrait = relicEffectData.GetParamBool();
    }
    
    public IEnumerator OnCardPlayed(CardPlayedRelicEffectParams relicEffectParams)
    {
        foreach(CardTraitData trait in _traits)
        {
            // Every hand card is tested against each trait, so a card holding two listed traits
            // loses both in one play.
            foreach (CardState card in relicEffectParams.cardManager.GetHand())
            {
                if (TraitDataShouldBeRemoved(trait, card))
                {
                    relicEffectParams.cardManager.RemoveTemporaryTraitFromCard(card, trait);
                }
            }
        }
        
        yield break;
    }

    public bool TestCardPlayed(CardPlayedRelicEffectParams relicEffectParams)
    {
        bool shouldTrigger = false;

        // Every trait in both lists is checked; the result only says whether at least one trait
        // qualifies for the played card.
        foreach (CardTraitData data in _traits)
        {
            if (TraitDataShouldBeRemoved(data, relicEffectParams.cardState))
            {
                shouldTrigger = true;
            }
        }

        foreach (CardTraitData data in _additionalTriggerTraits)
        {
            if (TraitDataShouldBeRemoved(data, relicEffectParams.cardState))
            {
                shouldTrigger = true;
            }
        }
      
        return shouldTrigger;
    }

    public void HandleSpecialDiscard(DiscardModifierRelicEffectParams relicEffectParams)
    {
        // Only discards caused by a card are handled. The trait is removed from the played card,
        // never from the triggering card, and only when both qualify for that same trait.
        if (relicEffectParams.triggeredByCard)
        {
            foreach(CardTraitData trait in _traits)
            {
                if (TraitDataShouldBeRemoved(trait, relicEffectParams.playedCard))
                {
                    if (TraitDataShouldBeRemoved(trait, relicEffectParams.triggeredCard))
                    {
                        relicEffectParams.cardManager.RemoveTemporaryTraitFromCard(relicEffectParams.playedCard, trait);
                    }
                }
            }
        }
    }

    private bool TraitDataShouldBeRemoved(CardTraitData traitData, CardState cardState)
    {
        // Starts from whether the card holds the trait as a temporary trait, with the trait's
        // state class resolved by name through Type.GetType.
        bool shouldAlwaysRemove = cardState.HasTemporaryTrait(Type.GetType(traitData.GetTraitStateName()));

        // With this flag set, a permanent copy of the trait also qualifies, although callers still
        // act through RemoveTemporaryTraitFromCard.
        if (_removeIfCardHasNonTempTrait)
        {
            shouldAlwaysRemove |= cardState.HasTrait(Type.GetType(traitData.GetTraitStateName()));
        }
        
        // The trait test is then combined with the card rules: not a champion and exactly the
        // configured card type. For example, with _cardType Spell, a spell holding the temporary
        // trait qualifies, but a champion never does.
        shouldAlwaysRemove = cardState != null && traitData != null &&
                             !cardState.IsChampionCard() &&
                             cardState.GetCardType() == _cardType &&
                             shouldAlwaysRemove;
        
        return shouldAlwaysRemove;
    }
}
