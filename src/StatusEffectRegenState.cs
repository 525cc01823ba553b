/*
 * Heals its character by a per-stack amount. TestTrigger passes whenever regen stacks exist.
 * OnTriggered reads the stacks again, so a count that fell to zero heals nothing.
 */
using System.Collections;

public sealed class StatusEffectRegenState : StatusEffectState
{
    public const string StatusId = "regen";

    public override bool TestTrigger(
        InputTriggerParams inputTriggerParams,
        OutputTriggerParams outputTriggerParams)
    {
        return inputTriggerParams.associatedCharacter.GetStatusEffectStacks(GetStatusId()) > 0;
    }

    protected override IEnumerator OnTriggered(
        InputTriggerParams inputTriggerParams,
        OutputTriggerParams outputTriggerParams)
    {
        int stacks = inputTriggerParams.associatedCharacter.GetStatusEffectStacks(GetStatusId());
        if (stacks <= 0)
        {
            yield break;
        }

        yield return inputTriggerParams.associatedCharacter.ApplyHeal(GetRegenAmount(stacks), true);
    }

    public override int GetEffectMagnitude(int stacks = 1)
    {
        return GetRegenAmount(stacks);
    }

    private int GetRegenAmount(int stacks)
    {
       // With parameter 2, relic modifier 0 and 4 stacks, it heals 8.
       return (GetParamInt() + relicManager.GetModifiedStatusMagnitudePerStack(StatusId, GetAssociatedCharacter().GetTeamType())) * stacks;
    }
}
