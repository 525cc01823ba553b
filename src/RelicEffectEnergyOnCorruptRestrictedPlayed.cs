/*
 * Changes the player's energy by a signed amount whenever a card carrying the
 * CardTraitCorruptRestricted trait is played. TestCardPlayed scans the card's traits, OnCardPlayed
 * applies the change, and GetActivatedDescription formats its magnitude.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LansaLix;

public sealed class RelicEffectEnergyOnCorruptRestrictedPlayed : RelicEffectBase, ICardPlayedRelicEffect
{
    int energyChange = 0;

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        this.energyChange = relicEffectData.GetParamInt();
    }

    public override string GetActivatedDescription()
    {
        string translationKey = _srcRelicData.GetRelicActivatedKey();
        // With no translation for the activated key, null is returned and no activation text is
        // shown, rather than the raw key.
        if (!translationKey.HasTranslation())
        {
            return null;
        }

        // The absolute value keeps the sign out of the text, so a change of -2 and one of +2 both
        // display as 2.
        return string.Format(translationKey.Localize(), Mathf.Abs(this.energyChange));
    }

    public bool TestCardPlayed(CardPlayedRelicEffectParams relicEffectParams)
    {
        // Missing params or card count as no match instead of throwing.
        if (relicEffectParams == null || relicEffectParams.cardState == null)
        {
            return false;
        }

        foreach (CardTraitState trait in relicEffectParams.cardState.GetTraitStates())
        {
            if (trait is CardTraitCorruptRestricted)
            {
                return true;
            }
        }

        return false;
    }

    public IEnumerator OnCardPlayed(CardPlayedRelicEffectParams relicEffectParams)
    {
        // The relic is reported as triggered even when the change is zero.
        this.NotifyRelicTriggered(relicEffectParams.relicManager);

        if (this.energyChange != 0)
        {
            // AddEnergy and RemoveEnergy each take a positive amount, so a change of -3 becomes
            // RemoveEnergy(3).
            if (this.energyChange > 0)
            {
                relicEffectParams.playerManager.AddEnergy(this.energyChange);
            }
            else
            {
                relicEffectParams.playerManager.RemoveEnergy(-this.energyChange);
            }
        }

        yield break;
    }
}
