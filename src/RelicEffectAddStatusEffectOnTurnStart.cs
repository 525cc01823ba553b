/*
 * On the one turn whose number equals turnCount, gives each character of the target team that
 * passes the subtype check every configured status effect stack. ApplyEffect walks the rooms from
 * the highest index down to 0 and refills a shared list with that room's characters each time.
 * Unless camera animation is turned off, it selects the character's room before adding the
 * statuses. Afterwards it notifies the relic and waits for the post-fire timing.
 */
using System.Collections;
using System.Collections.Generic;

public sealed class RelicEffectAddStatusEffectOnTurnStart : RelicEffectBase, IStatusEffectRelicEffect, IOnTurnStartRelicEffect
{
    private Team.Type targetTeam;
    private StatusEffectStackData[] statusEffects;
    private SubtypeData characterSubtype;
    private int turnCount;
    private bool doNotAnimateCamera;

    /// <summary>
    /// Cleared before each room is read, so characters from the previous room are not processed
    /// again.
    /// </summary>
    private List<CharacterState> toProcessCharacters = new List<CharacterState>(); // reusable temporary data for traversal

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        targetTeam = relicEffectData.GetParamSourceTeam();
        statusEffects = relicEffectData.GetParamStatusEffects();
        characterSubtype = relicEffectData.GetParamCharacterSubtype();
        // The int parameter is the turn number on which the effect fires. The bool below turns off
        // the room selection, the notification and the wait.
        turnCount = relicEffectData.GetParamInt();
        doNotAnimateCamera = relicEffectData.GetParamBool();
    }

    public IEnumerator ApplyEffect(RelicEffectParams relicEffectParams)
    {
        CombatManager combatManager = relicEffectParams.combatManager;
        RoomManager roomManager = relicEffectParams.roomManager;
        RelicManager relicManager = relicEffectParams.relicManager;
        SaveManager saveManager = relicEffectParams.saveManager;

        // This is an exact match: with turnCount 2 the effect fires on turn 2 only, not on any
        // later turn.
        if (combatManager.GetTurnCount() != turnCount)
        {
            yield break;
        }

        int roomIndex = roomManager.GetNumRooms() - 1;
        for (; roomIndex >= 0; --roomIndex)
        {
            toProcessCharacters.Clear();
            combatManager.GetAllCharactersInRoom(toProcessCharacters, roomManager.GetRoom(roomIndex));
            foreach (CharacterState character in toProcessCharacters)
            {
                // Both tests must pass: the team must match and the character manager's subtype
                // check must accept characterSubtype.
                if (character.GetTeamType() == targetTeam && character.GetCharacterManager().DoesCharacterPassSubtypeCheck(character, characterSubtype))
                {
                    if (!doNotAnimateCamera)
                    {
                        // The selected room changes once for every qualifying character, not once
                        // per room.
                        yield return roomManager.GetRoomUI().SetSelectedRoom(roomIndex, false);
                    }
                    foreach (StatusEffectStackData data in statusEffects)
                    {
                        character.AddStatusEffect(data.statusId, data.count);
                    }
                    if (!doNotAnimateCamera)
                    {
                        NotifyRelicTriggered(relicManager, character);
                        yield return CoreUtil.WaitForSecondsOrBreak(saveManager.GetActiveTiming().RelicEffectPostFire);
                    }
                }
            }
        }
    }

    public StatusEffectStackData[] GetStatusEffects()
    {
        return statusEffects;
    }
}
