/*
 * Passes the effect's rolled energy amount to the combat manager as a next-turn energy change; a
 * roll of zero or less changes nothing.
 */
using System.Collections;
using UnityEngine;

public sealed class CardEffectGainEnergyNextTurn : CardEffectBase
{
    public override bool CanPlayAfterBossDead => false;
    public override bool CanApplyInPreviewMode => false;

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        int energyToGain = cardEffectState.GetIntInRange();
        if (energyToGain > 0)
            cardEffectParams.combatManager.ModifyEnergyForNextTurn(energyToGain);
        yield break;
    }
}
