/*
 * Multiplies every status stack on each target by the int param. It does this by adding the
 * difference as new stacks, so stacks are never removed. Targets are processed from last to first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed class CardEffectMultiplyAllStatusEffects : CardEffectBase
{
    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        List<CharacterState.StatusEffectStack> multiplyingStatusEffects = new List<CharacterState.StatusEffectStack>();
        for (int i = cardEffectParams.targets.Count - 1; i >= 0; --i)
        {
            CharacterState target = cardEffectParams.targets[i];
            target.GetStatusEffects(out multiplyingStatusEffects);
            foreach (CharacterState.StatusEffectStack multiplyingStatusEffect in multiplyingStatusEffects)
            {
                string status = multiplyingStatusEffect.State.GetStatusId();
                int magnitude = cardEffectState.GetParamInt();
                int exisitingStatusEffects = multiplyingStatusEffect.Count;

                // For example, 3 stacks times 2 gives 6, so 3 stacks are added. A multiplier of 1
                // or less adds nothing, because either the product or the difference is not
                // positive.
                int potentialTotalStatusAmount = exisitingStatusEffects * magnitude;
                if (potentialTotalStatusAmount > 0)
                {
                    int statusToGain = potentialTotalStatusAmount - exisitingStatusEffects;
                    if (statusToGain > 0)
                    {
                        // Each added status is tagged with this effect type and the card or relic
                        // that caused it.
                        CharacterState.AddStatusEffectParams effectParams = new CharacterState.AddStatusEffectParams
                        {
                            sourceRelicState = cardEffectParams.sourceRelic,
                            sourceCardState = cardEffectParams.playedCard,
                            cardManager = cardEffectParams.cardManager,
                            sourceIsHero = cardEffectState.GetSourceTeamType() == Team.Type.Heroes,
                            fromEffectType = typeof(CardEffectMultiplyAllStatusEffects)
                        };
                        target.AddStatusEffect(status, statusToGain, effectParams);
                    }
                }
            }
        }

        yield break;
    }
}
