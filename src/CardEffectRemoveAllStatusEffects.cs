/*
 * Removes from every target each status whose display category matches the effect's integer
 * parameter. It removes the whole stack or, when the boolean parameter is set, half of it rounded
 * up. TestEffect always allows the card.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed class CardEffectRemoveAllStatusEffects : CardEffectBase
{
    public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        return true;
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        // The integer parameter is narrowed through byte before the cast, so only its low byte
        // picks the category.
        StatusEffectData.DisplayCategory displayCategory = (StatusEffectData.DisplayCategory)(byte)cardEffectState.GetParamInt();
        bool reduceByHalf = cardEffectState.GetParamBool();
        List<CharacterState.StatusEffectStack> statusEffectList = new List<CharacterState.StatusEffectStack>();
        for (int i = 0; i < cardEffectParams.targets.Count; i++)
        {
            CharacterState target = cardEffectParams.targets[i];
            // The list is refilled for each target and cleared afterwards.
            target.GetStatusEffects(out statusEffectList, false);
            for (int j = 0; j < statusEffectList.Count; j++)
            {
                if (statusEffectList[j].State.GetDisplayCategory() == displayCategory)
                {
                    int removeAmount = statusEffectList[j].Count;
                    if (reduceByHalf)
                    {
                        // Rounds up, so a stack of 5 loses 3 and a stack of 1 loses 1.
                        removeAmount = Mathf.CeilToInt(removeAmount / 2f);
                    }

                    target.RemoveStatusEffect(statusEffectList[j].State.GetStatusId(), false, removeAmount, true, cardEffectParams.sourceRelic);
                    // The effect's VFX plays once for each removed status, not once per target.
                    target.GetCharacterUI().ShowEffectVFX(target, cardEffectState.GetAppliedVFX());
                }
            }
            statusEffectList.Clear();
        }
        yield break;
    }
}
