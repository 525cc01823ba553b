/// <summary>
/// Status that blocks attacking or healing when either is allowed, unless the character also has
/// the spark status. Unlike dazed, it leaves trigger firing alone.
/// </summary>
public sealed class StatusEffectInertState : StatusEffectState
{
    public const string StatusId = "inert";

    public override bool TestTrigger(InputTriggerParams inputTriggerParams, OutputTriggerParams outputTriggerParams)
    {
        if (inputTriggerParams.canAttackOrHeal
            && !inputTriggerParams.associatedCharacter.HasStatusEffect("spark"))
        {
            outputTriggerParams.canAttackOrHeal = false;
            return true;
        }

        return false;
    }
}
