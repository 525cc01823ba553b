/*
 * Damages every target by the multiplier times the summed attack of all targets. The amount is
 * computed once before any hit lands, so each target takes the same damage. Self-targeted use
 * suppresses duplicate sounds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed class CardEffectDamagePerTargetAttack : CardEffectHeal
{
    public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        return cardEffectParams.targets.Count > 0;
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        int multiplier = cardEffectState.GetIntInRange();
        // For example, a multiplier of 2 with targets of attack 5 and 10 gives 30, dealt to both
        // targets. With no targets the sum is 0.
        int damageAmount = GetDamageAmount(multiplier, cardEffectParams.targets);

        int soundGateId = SoundManager.INVALID_SOUND_GATE;
        if (cardEffectState.GetTargetMode() == TargetMode.Self)
        {
            soundGateId = cardEffectParams.combatManager.IgnoreDuplicateSounds(true);
        }

        for (int index = 0; index < cardEffectParams.targets.Count; ++index)
        {
            CharacterState target = cardEffectParams.targets[index];
            yield return cardEffectParams.combatManager.ApplyDamageToTarget(damageAmount, target, new CombatManager.ApplyDamageToTargetParameters
            {
                playedCard = cardEffectParams.playedCard,
                finalEffectInSequence = cardEffectParams.finalEffectInSequence,
                relicState = cardEffectParams.sourceRelic,
                selfTarget = cardEffectParams.selfTarget,
                vfxAtLoc = cardEffectState.GetAppliedVFX(),
                showDamageVfx = cardEffectParams.allowPlayingDamageVfx
            });
        }

        // This is released in every mode; the invalid id is passed when no gate was taken.
        cardEffectParams.combatManager.ReleaseIgnoreDuplicateCuesHandle(soundGateId);
    }

    private int GetDamageAmount(int multiplier, List<CharacterState> targets)
    {
        int totalAttack = 0;
        foreach (CharacterState target in targets)
        {
            totalAttack += target.GetAttackDamage();
        }

        return multiplier * totalAttack;
    }
}
