/*
 * When fired, shows the localized revive name on the attacked character and spawns a new monster
 * from that character's data at the same spawn point and room. Both the attacked character and its
 * spawn point must be set when it runs.
 */
using System.Collections;

public sealed class StatusEffectReviveState : StatusEffectState
{
    public const string StatusId = "revive";

    protected override IEnumerator OnTriggered(
        InputTriggerParams inputTriggerParams,
        OutputTriggerParams outputTriggerParams)
    {
        CharacterData characterData = inputTriggerParams.attacked.GetSourceCharacterData();
        SpawnPoint replacementSpawnPoint = inputTriggerParams.attacked.GetSpawnPoint();
        int roomIndex = replacementSpawnPoint.GetRoomOwner().GetRoomIndex();
        SpawnMode spawnMode = SpawnMode.SelectedSlot;

        inputTriggerParams.attacked.ShowNotification(StatusEffectManager.GetLocalizedName(StatusId),
            PopupNotificationUI.Source.General);

        yield return inputTriggerParams.combatManager.GetMonsterManager().CreateMonsterState(characterData,
            null, roomIndex, null, spawnMode, replacementSpawnPoint, null, false);
    }
}
