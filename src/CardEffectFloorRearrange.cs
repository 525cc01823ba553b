/*
 * Moves the dropped target to the back or front slot of its room. It gathers that target's team in
 * the room and keeps the living units that are not outer train bosses. It then walks the target
 * one slot at a time toward the goal index, swapping spawn points with each neighbour. After
 * refreshing positions and waiting the movement time, it notifies the relic manager once per moved
 * character. TestEffect and ApplyEffect share the cached lists, which GetTargetsActiveInRoom
 * refills on each call.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public sealed class CardEffectFloorRearrange : CardEffectBase
{
    /// <summary>
    /// The effect's int param is cast to this enum; TestEffect rejects any value other than 0 or 1.
    /// </summary>
    private enum SpawnMode
    {
        BackSlot = 0,
        FrontSlot = 1,
    }

    List<CharacterState> targetsActiveInRoom = new List<CharacterState>();
    List<SpawnPoint> targetsSpawnPoints = new List<SpawnPoint>();
    List<CharacterState> movingUnits = new List<CharacterState>();

    /// <summary>
    /// Fills and returns the shared targetsActiveInRoom with the characters of the first target's
    /// team in its room. The list stays empty when there are no targets, when the first target or
    /// its spawn point is null, or when it is on neither team. dropTarget is the first target, or
    /// null when the target list is empty.
    /// </summary>
    private List<CharacterState> GetTargetsActiveInRoom(CardEffectParams cardEffectParams, out CharacterState dropTarget)
    {
        targetsActiveInRoom.Clear();
        dropTarget = null;

        if (cardEffectParams.targets?.Count > 0)
        {
            dropTarget = cardEffectParams.targets[0];
            if (dropTarget != null && dropTarget.GetSpawnPoint() != null)
            {
                if (dropTarget.GetTeamType() == Team.Type.Heroes)
                {

                    cardEffectParams.heroManager.AddCharactersInRoomToList(targetsActiveInRoom, dropTarget.GetSpawnPoint().GetRoomOwner().GetRoomIndex());
                }
                else if (dropTarget.GetTeamType() == Team.Type.Monsters)
                {
                    cardEffectParams.monsterManager.AddCharactersInRoomToList(targetsActiveInRoom, dropTarget.GetSpawnPoint().GetRoomOwner().GetRoomIndex());
                }
            }
        }

        return targetsActiveInRoom;
    }

    public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        SpawnMode mode = (SpawnMode)cardEffectState.GetParamInt();
        if (mode != SpawnMode.BackSlot && mode != SpawnMode.FrontSlot)
        {
            LansaLix.Logging.Log.Error(LansaLix.Logging.LogGroups.Gameplay, $"Cannot floor rearrange on given SpawnMode of {mode}");
            return false;
        }

        CharacterState droppedTarget;
        List<CharacterState> unitsInRoom = GetTargetsActiveInRoom(cardEffectParams, out droppedTarget);
        
        // A non-empty list also guarantees that droppedTarget and its spawn point were non-null,
        // which ApplyEffect depends on.
        return unitsInRoom.Count > 0;
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        CharacterState droppedTarget;
        List<CharacterState> unitsInRoom = GetTargetsActiveInRoom(cardEffectParams, out droppedTarget);
        
        // Reads the room before the dead check, so this relies on TestEffect having passed for the
        // same params.
        RoomState room = droppedTarget.GetSpawnPoint().GetRoomOwner();
        if (droppedTarget.IsDead || droppedTarget.IsDestroyed)
        {
            yield break;
        }

        // Outer train bosses and immobile characters are not moved; each shows a notification and
        // the effect ends with nothing changed.
        if (droppedTarget.IsOuterTrainBoss())
        {
            string notification = "FloorRearrangeError_BigBoss".Localize();
            droppedTarget.ShowNotification(notification, PopupNotificationUI.Source.General);
            yield break;
        }

        if (droppedTarget.HasStatusEffect("immobile"))
        {
            string notification = CardEffectBump.GetErrorMessage(CardEffectBump.BumpError.ImmobileCharacter);
            droppedTarget.ShowNotification(notification, PopupNotificationUI.Source.General);
            yield break;
        }

        targetsSpawnPoints.Clear();
        // The filtered list keeps room order; the switch below maps BackSlot to index 0 and
        // FrontSlot to the last index.
        foreach (CharacterState target in unitsInRoom)
        {
            if (target.IsOuterTrainBoss() || !target.IsAlive || target.IsDestroyed)
            {
                continue;
            }

            targetsSpawnPoints.Add(target.GetSpawnPoint());
        }

        int goalSpawnIndex = -1;
        int totalSpawns = targetsSpawnPoints.Count;
        SpawnMode mode = (SpawnMode)cardEffectState.GetParamInt();

        switch (mode)
        {
            case SpawnMode.BackSlot:
            {
                goalSpawnIndex = 0;
                break;
            }
            case SpawnMode.FrontSlot:
            {
                // With no eligible units totalSpawns is 0, so the goal becomes -1 and is caught by
                // the check below.
                goalSpawnIndex = totalSpawns - 1;
                break;
            }
            default:
            {
                LansaLix.Logging.Log.Error(LansaLix.Logging.LogGroups.Gameplay, $"Cannot floor rearrange on given SpawnMode of {mode}");
                break;
            }
        }

        // Starts equal to the goal so that, if the dropped target's spawn point is not in the
        // filtered list, the loop below does nothing.
        int targetSpawnIndex = goalSpawnIndex;

        if (goalSpawnIndex < 0)
        {
            LansaLix.Logging.Log.Error(LansaLix.Logging.LogGroups.Gameplay, "Cannot floor rearrange as no valid goal index could be determined.");
        }
        else
        {
            // Find index of dropped target in terms of the filtered list.
            for (int i = 0; i < targetsSpawnPoints.Count; i++)
            {
                // There is no break, so the last matching index is kept.
                if (targetsSpawnPoints[i] == droppedTarget.GetSpawnPoint())
                {
                    targetSpawnIndex = i;
                }
            }

            movingUnits.Clear();
            // The dropped target is added first, so the relic callback fires for it even when it
            // already sits at the goal.
            movingUnits.Add(droppedTarget);
            
            // Bubble sorting everything.
            while (targetSpawnIndex != goalSpawnIndex)
            {
                bool pushTowardsFront = targetSpawnIndex < goalSpawnIndex;
                int swappedIndex = targetSpawnIndex + (pushTowardsFront ? 1 : -1);

                // Indices outside the list give null, so the matching SetSpawnPoint step is
                // skipped instead of indexing out of range.
                SpawnPoint targetClicked = CoreUtil.INRANGE(swappedIndex, 0, (targetsSpawnPoints?.Count ?? 0) - 1) ? targetsSpawnPoints[swappedIndex] : null;
                SpawnPoint targetDropped = CoreUtil.INRANGE(targetSpawnIndex, 0, (targetsSpawnPoints?.Count ?? 0) - 1) ? targetsSpawnPoints[targetSpawnIndex] : null;

                // The neighbour is read before the target moves into its spawn point; reading it
                // afterwards would return the dropped target itself.
                CharacterState swappedTarget = targetClicked?.GetCharacterState();
                if (droppedTarget != null && targetClicked != null)
                {
                    droppedTarget.SetSpawnPoint(targetClicked);
                    if (!movingUnits.Contains(droppedTarget)) { movingUnits.Add(droppedTarget); }
                }

                if (swappedTarget != null && targetDropped != null)
                {
                    swappedTarget.SetSpawnPoint(targetDropped);
                    if (!movingUnits.Contains(swappedTarget)) { movingUnits.Add(swappedTarget); }
                }

                // The dropped target now occupies swappedIndex, so the next pass continues from
                // there.
                targetSpawnIndex = swappedIndex;
            }

            // Update spawn points
            room.UpdateSpawnPointPositions(Team.Type.Heroes | Team.Type.Monsters);

            float moveTime = cardEffectParams.saveManager.GetActiveTiming().MovementTime;
            // Waiting the configured movement time lets the move finish before relics react.
            yield return new WaitForSeconds(moveTime);

            // Run relic handling
            foreach (CharacterState character in movingUnits)
            {
                // Relics are notified in the order the characters were added: the dropped target
                // first, then each neighbour it passed.
                yield return cardEffectParams.relicManager.CharacterFloorRearranged(character);
            }
        }        
    }
}
