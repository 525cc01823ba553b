/*
 * For every target, multiplies the stack count of each status effect whose display category is
 * Positive by this effect's integer parameter. It works by adding only the missing stacks to the
 * existing ones. The coroutine does all of its work in one step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LansaLix;

public sealed class CardEffectMultiplyAllPositiveStatusEffects : CardEffectBase
{
    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        List<CharacterState.StatusEffectStack> statusEffects = new List<CharacterState.StatusEffectStack>();

        // Targets are walked from last to first; each target is handled on its own, so the order
        // only decides which target gets its stacks first.
        for (int i = cardEffectParams.targets.Count - 1; i >= 0; i--)
        {
            var target = cardEffectParams.targets[i];

            target.GetStatusEffects(out statusEffects, false);
            foreach (var statusEffect in statusEffects)
            {
                // this only supports buffs
                if (statusEffect.State.GetDisplayCategory() == StatusEffectData.DisplayCategory.Positive)
                {
                    string effectId = statusEffect.State.GetStatusId();
                    int multiple = cardEffectState.GetParamInt();
                    int numOriginalStacks = statusEffect.Count;
                    // Worked example: 3 stacks with a multiple of 2 gives toAdd 6. A multiple of 0
                    // or a negative multiple gives toAdd ≤ 0, so no stacks are added.
                    int toAdd = numOriginalStacks * multiple;

                    if (toAdd > 0)
                    {
                        // add on the difference, rather than the full amount (the original stacks are already present)
                        int toAddMinusOriginal = toAdd - numOriginalStacks;
                        // The difference is 0 when the multiple is 1, so a multiple of 1 leaves
                        // the stacks unchanged. With 3 stacks and a multiple of 2, this adds 3,
                        // which brings the total to 6.
                        if (toAddMinusOriginal > 0)
                        {
                            var addParams = new CharacterState.AddStatusEffectParams()
                            {
                                sourceRelicState = cardEffectParams.sourceRelic,
                                sourceCardState = cardEffectParams.playedCard,
                                cardManager = cardEffectParams.cardManager,
                                sourceIsHero = cardEffectState.GetSourceTeamType() == Team.Type.Heroes,
                                fromEffectType = typeof(CardEffectMultiplyAllStatusEffects)
                            };

                            target.AddStatusEffect(effectId, toAddMinusOriginal, addParams);
                        }
                    }
                }
            }
        }
        // Nothing is yielded, so the caller's iteration ends right after all targets are
        // processed.
        yield break;
    }
}
