/// <summary>
/// Status that sets the character's movement speed to zero each time it is tested and always
/// reports a trigger.
/// </summary>
public sealed class StatusEffectImmobileState : StatusEffectState 
{
    public const string StatusId = "immobile";

    public override bool TestTrigger(InputTriggerParams inputTriggerParams, OutputTriggerParams outputTriggerParams)
    {
        outputTriggerParams.movementSpeed = 0; 
        return true;
    }
}
