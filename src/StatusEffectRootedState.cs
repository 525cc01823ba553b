/// <summary>
/// Sets movement speed to zero and always reports triggered. For a treasure collector it also turns
/// off attacking, healing and trigger firing whenever either was allowed in the input.
/// </summary>
public sealed class StatusEffectRootedState : StatusEffectState
{
    public const string StatusId = "rooted";
    
    public override bool TestTrigger(
        InputTriggerParams inputTriggerParams,
        OutputTriggerParams outputTriggerParams)
    {
        outputTriggerParams.movementSpeed = 0;

        if (inputTriggerParams.associatedCharacter?.IsTreasureCollector() ?? false)
        {
            if (inputTriggerParams.canAttackOrHeal || inputTriggerParams.canFireTriggers)
            {
                outputTriggerParams.canAttackOrHeal = false;
                outputTriggerParams.canFireTriggers = false;
            }
        }

        return true;
    }
}
