/*
 * Multiplies one status on each target, processing targets from last to first. The status and the
 * multiplier come from the stack data returned by the inherited GetStatusEffectStack, and the
 * stack count acts as the multiplier. The rolled int is a percent chance checked per target.
 */
using System.Collections;
using UnityEngine;

public sealed class CardEffectMultiplyStatusEffect : CardEffectAddStatusEffect
{
    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        StatusEffectStackData statusEffectStack = GetStatusEffectStack(cardEffectState.GetSourceCardEffectData(), cardEffectState, cardEffectParams.selfTarget);
        if (statusEffectStack == null)
        {
            yield break;
        }

        int chance = cardEffectState.GetIntInRange();
        for (int i = cardEffectParams.targets.Count - 1; i >= 0; --i)
        {
            CharacterState target = cardEffectParams.targets[i];
            // A chance of 0 skips the roll and always applies; any other value is compared against
            // a battle RNG roll.
            if (chance == 0 || RandomManager.Range(0, 100, RngId.Battle) < chance)
            {
                string status = statusEffectStack.statusId;
                int magnitude = statusEffectStack.count;
                int exisitingStatusEffects = target.GetStatusEffectStacks(status);

                // For example, 4 stacks with a count of 3 gives 12, so 8 are added. Targets
                // without the status have a product of 0 and gain nothing.
                int potentialTotalStatusAmount = exisitingStatusEffects * magnitude;
                if (potentialTotalStatusAmount > 0)
                {
                    int statusToGain = potentialTotalStatusAmount - exisitingStatusEffects;
                    if (statusToGain > 0)
                    {
                        CharacterState.AddStatusEffectParams effectParams = new CharacterState.AddStatusEffectParams
                        {
                            sourceRelicState = cardEffectParams.sourceRelic,
                            sourceCardState = cardEffectParams.playedCard,
                            cardManager = cardEffectParams.cardManager,
                            sourceIsHero = cardEffectState.GetSourceTeamType() == Team.Type.Heroes,
                            fromEffectType = typeof(CardEffectMultiplyStatusEffect)
                        };
                        target.AddStatusEffect(status, statusToGain, effectParams);
                    }
                }
            }
        }

        yield break;
    }
}
