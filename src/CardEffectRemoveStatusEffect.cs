/*
 * Removes up to the parameter's stack count of one status from each target, optionally only from
 * targets with a given subtype. Tooltip status lookup is delegated to CardEffectAddStatusEffect's
 * static helper.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed class CardEffectRemoveStatusEffect : CardEffectBase
{
    public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        SubtypeData subtypeData = cardEffectState.GetTargetCharacterSubtype();
        // With a real subtype set, the card is playable only if at least one target has that
        // subtype. Without one it is always playable.
        if (subtypeData != null && !subtypeData.IsNone)
        {
            for (int i = 0; i < cardEffectParams.targets.Count; i++)
            {
                if (cardEffectParams.targets[i].GetHasSubtype(subtypeData))
                {
                    return true;
                }
            }
            return false;
        }
        return true;
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        StatusEffectStackData removeStack = cardEffectState.GetParamStatusStack();
        if (removeStack == null)
        {
            // Without a status stack parameter the effect does nothing.
            yield break;
        }

        for (int i = 0; i < cardEffectParams.targets.Count; i++)
        {
            CharacterState target = cardEffectParams.targets[i];
            // Removal is capped by what the target holds. For example, a parameter of 3 against 2
            // stacks removes 2.
            int removeCount = Mathf.Min(removeStack.count, target.GetStatusEffectStacks(removeStack.statusId));
            if (removeCount > 0)
            {
                SubtypeData subtypeData = cardEffectState.GetTargetCharacterSubtype();
                bool hasSubtype = subtypeData != null && !subtypeData.IsNone;
                // Targets lacking the subtype are skipped even though TestEffect passed because
                // some other target had it.
                if (!hasSubtype || (hasSubtype && target.GetHasSubtype(subtypeData)))
                {
                    target.RemoveStatusEffect(removeStack.statusId, false, removeCount, true, cardEffectParams.sourceRelic);
                }
            }
        }

        yield break;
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
