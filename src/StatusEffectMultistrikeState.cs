/*
 * Sets the attack count to the integer parameter plus stacks minus one; for example, parameter 1
 * with 3 stacks gives 3. The test always passes, and count is left unset when there are no stacks.
 */
using UnityEngine;

public sealed class StatusEffectMultistrikeState : StatusEffectState
{
    public const string StatusId = "multistrike";

    public override bool TestTrigger(
        InputTriggerParams inputTriggerParams,
        OutputTriggerParams outputTriggerParams)
    {
        int stacks = inputTriggerParams.associatedCharacter.GetStatusEffectStacks(GetStatusId());
        if (stacks > 0)
        {
            outputTriggerParams.count = GetEffectMagnitude(stacks);
        }

        return true;
    }

    public override int GetEffectMagnitude(int stacks = 1)
    {
        return GetParamInt() + stacks - 1;
    }
}
