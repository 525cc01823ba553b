/*
 * Removes a status from each target, at most as many stacks per target as the selected room's
 * current corruption, then adjusts the room's corruption by the corruption minus the total
 * removed. The adjustment is capped by the room's maximum corruption. TestEffect always allows the
 * card.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed class CardEffectRemoveStatusEffectPerCorrupt : CardEffectBase
{
    public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        return true;
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        StatusEffectStackData removeStack = cardEffectState.GetParamStatusStack();
        if (removeStack == null)
        {
            // Without a status stack parameter, neither removal nor the corruption change happens.
            yield break;
        }

        RoomState roomState = CardEffectBase.GetSelectedRoom(cardEffectParams);
        int corruption = roomState.GetCurrentCorruption();
        int totalRemoveCount = 0;
        for (int i = 0; i < cardEffectParams.targets.Count; i++)
        {
            // Corruption is read once and not changed inside the loop. At zero the loop ends at
            // once, nothing is removed and the adjustment is zero.
            if (corruption <= 0)
            {
                break;
            }

            CharacterState target = cardEffectParams.targets[i];
            // Each target's removal is capped separately. For example, with corruption 4, a target
            // with 6 stacks loses 4.
            int removeCount = Mathf.Min(target.GetStatusEffectStacks(removeStack.statusId), corruption);
            // This adds to the running value, so every target's removal is used below.
            totalRemoveCount += removeCount;
            target.RemoveStatusEffect(removeStack.statusId, false, removeCount, true, cardEffectParams.sourceRelic);
        }

        // For example, with corruption 4 and 3 stacks removed across all targets, the adjustment
        // is 1.
        int corruptionAdjustment = corruption - totalRemoveCount;
        yield return roomState.AdjustCorruption(cardEffectParams.combatManager, cardEffectParams.relicManager, corruptionAdjustment, roomState.GetMaxCorruption());
    }

    public override void GetTooltipsStatusList(CardEffectState cardEffectState, ref List<string> outStatusIdList)
    {
        GetTooltipsStatusList(cardEffectState.GetSourceCardEffectData(), ref outStatusIdList);
    }

    public static void GetTooltipsStatusList(CardEffectData cardEffectData, ref List<string> outStatusIdList)
    {
        CardEffectAddStatusEffect.GetTooltipsStatusList(cardEffectData, ref outStatusIdList);
    }
}
