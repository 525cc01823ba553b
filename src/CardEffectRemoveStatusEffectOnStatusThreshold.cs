/*
 * Removes a status from the first target only when that target holds a second, required status at
 * or above a threshold. Setup must run first, because it loads both status entries that the test
 * and the apply steps read.
 */
using System.Collections;
using System.Collections.Generic;

public sealed class CardEffectRemoveStatusEffectOnStatusThreshold : CardEffectBase
{
    StatusEffectStackData statusRequirement;
    StatusEffectStackData statusToRemove;

    public override void Setup(CardEffectState cardEffectState)
    {
        base.Setup(cardEffectState);
        StatusEffectStackData[] statuses = cardEffectState.GetParamStatusEffectStackData();
        // The parameter array needs at least two entries: index 0 is the requirement and index 1
        // the status to remove.
        statusRequirement = statuses[0];
        statusToRemove = statuses[1];
    }

    public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        List<CharacterState> targetList = cardEffectParams.targets;
        if (targetList.Count <= 0) { return false; }
        CharacterState target = targetList[0];
        int statusCount = target.GetStatusEffectStacks(statusRequirement.statusId);
        // Passes when the target has the status to remove and holds at least the required count.
        // For example, a requirement of 3 is met by 3 stacks but not by 2.
        return target.HasStatusEffect(statusToRemove.statusId) && !(statusCount < statusRequirement.count);
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        List<CharacterState> targetList = cardEffectParams.targets;
        if (targetList.Count <= 0) { yield break; }
        CharacterState target = targetList[0];
        // Removes the configured count from the first target, with no source relic. Any other
        // targets are ignored.
        target.RemoveStatusEffect(statusToRemove.statusId, false, statusToRemove.count, true, null);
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
