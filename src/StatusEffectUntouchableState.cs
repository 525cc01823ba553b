/// <summary>
/// Untouchable status: the unit can never be targeted. Whenever it is tested for triggering, it
/// zeroes the output damage, forbids attacking or healing, and reports that it triggered.
/// </summary>
public sealed class StatusEffectUntouchableState : StatusEffectState
{
    public const string StatusId = "untouchable";

    public override bool GetUnitIsTargetable(bool inCombat)
    {
        return false;
    }

    public override bool TestTrigger(InputTriggerParams inputTriggerParams, OutputTriggerParams outputTriggerParams)
    {
        outputTriggerParams.damage = 0;
        outputTriggerParams.canAttackOrHeal = false;

        return true;
    }
}
