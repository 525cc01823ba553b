/*
 * On trigger, a character with no ephemeral stacks left is marked to burn out, its OnBurnout
 * trigger is queued and run, and then it is sacrificed. While stacks remain, nothing happens.
 */
using System.Collections;
using System.Collections.Generic;

public sealed class StatusEffectEphemeralState : StatusEffectState 
{
    public const string StatusId = "ephemeral";

    protected override IEnumerator OnTriggered(InputTriggerParams inputTriggerParams, OutputTriggerParams outputTriggerParams)
    {
        CharacterState characterState = inputTriggerParams.associatedCharacter;

        // If we have chance to survive future burnout events, stop
        if (characterState.GetStatusEffectStacks(StatusId) > 0)
        {
            yield break;
        }

        characterState.SetWillBurnout();
        yield return inputTriggerParams.combatManager.QueueAndRunTrigger(
            characterState,
            CharacterTriggerData.Trigger.OnBurnout,
            true,
            true
        );

        // Runs after the burnout trigger has finished, so that trigger's effects apply before the
        // character is sacrificed.
        yield return characterState.Sacrifice(null, false);
    }
}
