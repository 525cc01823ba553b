/*
 * After a card is discarded, any configured temporary trait it holds is removed, provided it
 * matches the configured card type and is not a champion. TestOnCardDiscarded reports whether at
 * least one trait qualifies, and OnCardDiscarded performs the removal using the same test.
 */
using UnityEngine;
using System;

public class RelicEffectRemoveTempTraitPostDiscard : RelicEffectBase, IOnPostDiscardRelicEffect
{
    private CardType _cardType;
    private Team.Type _sourceTeam;
    private System.Collections.Generic.List<CardTraitData> _traits;

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        _cardType = relicEffectData.GetParamCardType();
        _sourceTeam = relicEffectData.GetParamSourceTeam();
        _traits = relicEffectData.GetTraits();
    }
    
    public bool TestOnCardDiscarded(CardPostDiscardRelicEffectParams relicEffectParams)
    {
        bool shouldTrigger = false;

        foreach (CardTraitData data in _traits)
        {
            if (TraitDataShouldBeRemoved(data, relicEffectParams.cardState))
            {
                shouldTrigger = true;
            }
        }
      
        return shouldTrigger;
    }

    public void OnCardDiscarded(CardPostDiscardRelicEffectParams relicEffectParams)
    {
        // Each listed trait is checked separately, so a discarded card holding two of them loses
        // both.
        foreach(CardTraitData trait in _traits)
        {
            if (TraitDataShouldBeRemoved(trait, relicEffectParams.cardState))
            {
                    relicEffectParams.cardManager.RemoveTemporaryTraitFromCard(relicEffectParams.cardState, trait);
            }
        }
    }

    private bool TraitDataShouldBeRemoved(CardTraitData traitData, CardState cardState)
    {
        // Only temporary traits count here, with no option for permanent ones. The trait type is
        // looked up from its state class name.
        bool shouldAlwaysRemove = cardState != null && traitData != null &&
                                  !cardState.IsChampionCard() &&
                                  cardState.GetCardType() == _cardType &&
                                  cardState.HasTemporaryTrait(Type.GetType(traitData.GetTraitStateName()));
        
        return shouldAlwaysRemove;
    }
}
