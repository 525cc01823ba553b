/// <summary>
/// Status that, when the character could attack or heal or could fire triggers, turns both off
/// together and reports a trigger. When neither was allowed it does nothing.
/// </summary>
public sealed class StatusEffectDazedState : StatusEffectState 
{
    public const string StatusId = "dazed";

    public override bool TestTrigger(InputTriggerParams inputTriggerParams, OutputTriggerParams outputTriggerParams)
    {
        // Stop both attacks and actions from triggering
        if (inputTriggerParams.canAttackOrHeal || inputTriggerParams.canFireTriggers)
        {
            outputTriggerParams.canAttackOrHeal = false;
            outputTriggerParams.canFireTriggers = false;

            return true;
        }

        return false;
    }
}
