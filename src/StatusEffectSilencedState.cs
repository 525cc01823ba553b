/// <summary>
/// Blocks trigger firing: when the input allows triggers it clears that flag in the output and
/// reports triggered; otherwise it reports nothing.
/// </summary>
public sealed class StatusEffectSilencedState : StatusEffectState
{
    public const string StatusId = "silenced";

    public override bool TestTrigger(
        InputTriggerParams inputTriggerParams,
        OutputTriggerParams outputTriggerParams)
    {
        if (inputTriggerParams.canFireTriggers)
        {
            outputTriggerParams.canFireTriggers = false;
            return true;
        }

        return false;
    }
}
