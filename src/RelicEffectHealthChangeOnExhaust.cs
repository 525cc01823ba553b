/*
 * Changes pyre health by a signed amount when a played card will exhaust. TestCardPlayed looks for
 * an exhaust trait that reports it will exhaust on this play. OnCardPlayed notifies and applies
 * the change through AdjustTowerHP, and GetActivatedDescription formats the magnitude.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LansaLix;

public sealed class RelicEffectHealthChangeOnExhaust : RelicEffectBase, ICardPlayedRelicEffect, IExhaustRelicEffect
{
    int healthChange = 0;

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        healthChange = relicEffectData.GetParamInt();
    }

    public override string GetActivatedDescription()
    {
        string translationKey = _srcRelicData.GetRelicActivatedKey();
        if (!translationKey.HasTranslation())
        {
            // Without a translation, null is returned and no activation text is shown.
            return null;
        }

        // The absolute value hides the sign, so -3 displays as 3.
        return string.Format(translationKey.Localize(), Mathf.Abs(healthChange));
    }

    public bool TestCardPlayed(CardPlayedRelicEffectParams relicEffectParams)
    {
        if (relicEffectParams == null || relicEffectParams.cardState == null)
        {
            return false;
        }

        foreach (CardTraitState trait in relicEffectParams.cardState.GetTraitStates())
        {
            // Having an exhaust trait is not enough; the trait must report that the card exhausts
            // on this play, given the card and the relic manager.
            if (trait is CardTraitExhaustState exhaustState && exhaustState.WillExhaustOnNextPlay(relicEffectParams.cardState, relicEffectParams.relicManager))
            {
                return true;
            }
        }

        return false;
    }

    public IEnumerator OnCardPlayed(CardPlayedRelicEffectParams relicEffectParams)
    {
        this.NotifyRelicTriggered(relicEffectParams.relicManager);
        // The signed value is passed straight through, so a negative value lowers pyre health.
        relicEffectParams.playerManager.AdjustTowerHP(this.healthChange);
        yield break;
    }
}
