/*
 * Spawns a configured list of characters into one room at the start of combat. Initialize reads
 * the room index, target team and characters from the effect data. TestEffect passes only for an
 * index inside the room count. ApplyEffect selects that room, spawns the list once for each
 * flagged team with a pause after each created unit, and holds a duplicate-sound handle until the
 * closing pause ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed class RelicEffectSpawnUnitStartOfCombat : RelicEffectBase, IStartOfCombatRelicEffect, IRelicEffect,
    ICharacterGeneratingRelicEffect
{
    /// <summary>
    /// Starts at -1, so TestEffect fails until Initialize sets it; with 3 rooms, only 0, 1 and 2
    /// pass.
    /// </summary>
    int roomIndex = -1;
    /// <summary>
    /// Read as a flags value: with both Heroes and Monsters set, ApplyEffect spawns every listed
    /// character once for each side.
    /// </summary>
    Team.Type targetTeam;
    List<CharacterData> paramCharacters;

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        roomIndex = relicEffectData.GetParamInt();
        targetTeam = relicEffectData.GetParamSourceTeam();
        paramCharacters = relicEffectData.GetParamCharacters();
    }

    public bool TestEffect(RelicEffectParams relicEffectParams)
    {
        return roomIndex >= 0 && roomIndex < relicEffectParams.roomManager.GetNumRooms();
    }

    public IEnumerator ApplyEffect(RelicEffectParams relicEffectParams)
    {
        // Waits for the room selection to finish before any unit is created.
        yield return relicEffectParams.roomManager.GetRoomUI().SetSelectedRoom(roomIndex);

        int ignoreCuesHandle = relicEffectParams.combatManager.IgnoreDuplicateSounds();

        if (targetTeam.HasFlag(Team.Type.Heroes))
        {
            foreach (var character in paramCharacters)
            {
                CharacterState unitCharacterState = null;
                // The callback captures the new hero so the block below runs only when a unit was
                // actually created.
                yield return relicEffectParams.heroManager.SpawnHeroInRoom(character, roomIndex, null,
                    (spawnedHero) =>
                    {
                        unitCharacterState = spawnedHero;
                    });

                // A failed spawn leaves this null, so that character gets no notification and no
                // delay before the next one.
                if (unitCharacterState != null)
                {
                    // Hero spawn points are recomputed after each hero joins the room; the monster
                    // loop below does not do this.
                    relicEffectParams.roomManager.GetRoom(roomIndex).UpdateSpawnPointPositions(Team.Type.Heroes);

                    unitCharacterState.ShowNotification(string.Empty, PopupNotificationUI.Source.General, _srcRelicState);

                    yield return CoreUtil.WaitForSecondsOrBreak(relicEffectParams.combatManager.ActiveTiming.RelicEffectSpawnUnitStartOfCombatSuccessiveUnitsDelay);
                }
            }
        }

        if (targetTeam.HasFlag(Team.Type.Monsters))
        {
            foreach (var character in paramCharacters)
            {
                CharacterState unitCharacterState = null;
                yield return relicEffectParams.monsterManager.CreateMonsterState(character, null, roomIndex,
                    (character) =>
                    {
                        unitCharacterState = character;
                    },
                    SpawnMode.FrontSlot,
                    null, null, false, null, null, true);

                if (unitCharacterState != null)
                {
                    unitCharacterState.ShowNotification(string.Empty, PopupNotificationUI.Source.General, _srcRelicState);
                    yield return CoreUtil.WaitForSecondsOrBreak(relicEffectParams.combatManager.ActiveTiming.RelicEffectSpawnUnitStartOfCombatSuccessiveUnitsDelay);
                }
            }
        }

        yield return CoreUtil.WaitForSecondsOrBreak(relicEffectParams.combatManager.ActiveTiming.RelicEffectPostUnitSpawnPause);

        relicEffectParams.combatManager.ReleaseIgnoreDuplicateCuesHandle(ignoreCuesHandle);
    }

    public override string GetActivatedDescription()
    {
        return string.Empty;
    }

    public CharacterData GetGeneratedCharacterDataForTooltip()
    {
        // Only the first configured character is offered for the tooltip, read with
        // GetValueOrDefault at index 0.
        return paramCharacters.GetValueOrDefault(0);
    }
}
