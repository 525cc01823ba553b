/*
 * Drains player energy when fired. It selects the character's room, removes energy equal to scorch
 * stacks plus one, and shows a notification with that amount. For example, 2 stacks remove 3
 * energy.
 */
using System.Collections;

public sealed class StatusEffectScorchState : StatusEffectState
{
    public const string StatusId = "scorch";
    
    protected override IEnumerator OnTriggered(
        InputTriggerParams inputTriggerParams,
        OutputTriggerParams outputTriggerParams)
    {
        yield return inputTriggerParams.roomManager.GetRoomUI()
            .SetSelectedRoom(inputTriggerParams.associatedCharacter.GetCurrentRoomIndex(), false);
        
        var stacks = inputTriggerParams.associatedCharacter.GetStatusEffectStacks(GetStatusId());
        stacks++;
        
        inputTriggerParams.playerManager.RemoveEnergy(stacks);
        inputTriggerParams.associatedCharacter.ShowNotification(
            string.Format("StatusEffectScorchState_Activated".Localize(), stacks),
            PopupNotificationUI.Source.General);
    }
}
