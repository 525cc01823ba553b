/// <summary>
/// Status that never fires through TestTrigger. When a removal of stacks leaves none, it queues the
/// character's OnHatched trigger with the combat manager.
/// </summary>
public sealed class StatusEffectHatchState : StatusEffectState
{
    public const string StatusId = "hatch";

    public override bool TestTrigger(InputTriggerParams inputTriggerParams, OutputTriggerParams outputTriggerParams)
    {
        return false;
    }

    public override void OnStacksRemoved(CharacterState character, int numStacksRemoved)
    {
        if (character.GetStatusEffectStacks(StatusId) <= 0)
        {
            character.GetCombatManager().QueueTrigger(character, CharacterTriggerData.Trigger.OnHatched, true);
        }
    }
}
