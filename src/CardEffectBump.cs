/*
 * Moves each target a number of rooms up or down the train, stops early at destroyed, full or
 * disallowed rooms, and reports why a move fell short. Bump runs in phases. First it decides every
 * destination through FindBumpSpawnPoint and, outside preview, reassigns spawn points; a preview
 * play only records rooms moved and stops. After that it updates slot positions, starts the move
 * animations, waits for all of them, and then runs relentless room destruction and hero post-move
 * triggers. ascendingCharacters and ascendAttemptCharacters carry the moved and the failed targets
 * between these phases.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

public sealed class CardEffectBump : CardEffectBase, ICardEffectStatuslessTooltip
{
    /// <summary>
    /// Maps each error to a localization key; None maps to an empty string.
    /// </summary>
    private static readonly Dictionary<BumpError, string> BumpErrorToMessageKey = new Dictionary<BumpError, string>
    {
        { BumpError.None, string.Empty },
        { BumpError.NoRoom, "BumpError_NoRoom" },
        { BumpError.SameRoom, "BumpError_SameRoom" },
        { BumpError.FurnaceRoom, "BumpError_FurnaceRoom" },
        { BumpError.DestroyedRoom, "BumpError_DestroyedRoom" },
        { BumpError.FullRoom, "BumpError_FullRoom" },
        { BumpError.BossFurnaceRoom, "BumpError_BossFurnaceRoom" },
        { BumpError.ImmobileCharacter, "BumpError_ImmobileCharacter" }
    };
    
    public static string GetErrorMessage(BumpError bumpError)
    {
        var message = string.Empty;
        // A listed error is localized. An unlisted error other than None logs a warning and yields
        // an empty message.
        if (BumpErrorToMessageKey.TryGetValue(bumpError, out message))
        {
            message = message.Localize();
        }
        else if (bumpError != BumpError.None)
        {
            Log.Warning(LogGroups.UI, $"Missing localization for bump error: {bumpError}");
        }
        return message;
    }
    
    /// <summary>
    /// Targets that changed spawn point, each paired with its old and new spawn point for the
    /// animation and trigger phases.
    /// </summary>
    private Dictionary<CharacterState, CharacterState.SpawnPointAscensionData> ascendingCharacters;
    /// <summary>
    /// Targets that tried to move but could not, including rooted units that lost their rooted
    /// status; heroes among them still get the post-move trigger flagged as an attempt.
    /// </summary>
    private List<CharacterState> ascendAttemptCharacters;
    /// <summary>
    /// Stored in Setup and read by GetTooltipBaseKey to pick the tooltip direction.
    /// </summary>
    private CardEffectState cachedState;

    public override void Setup(CardEffectState cardEffectState)
    {
        cachedState = cardEffectState;
        
        base.Setup(cardEffectState);
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        yield return Bump(cardEffectParams, cardEffectState.GetSourceCardEffectData().GetParamInt());
    }

    /// <summary>
    /// Values are signed steps, so casting to int gives -1 or +1 room per step in
    /// FindBumpSpawnPoint.
    /// </summary>
    public enum BumpDirection
    {
        Down = -1,
        Up   = 1
    }

    public IEnumerator Bump(CardEffectParams cardEffectParams, int bumpAmount)
    {
        // Created lazily and cleared on every call so results from an earlier bump do not leak
        // into this one.
        ascendingCharacters ??= new Dictionary<CharacterState, CharacterState.SpawnPointAscensionData>();
        ascendingCharacters.Clear();
        ascendAttemptCharacters ??= new List<CharacterState>();
        ascendAttemptCharacters.Clear();

        var targets     = new List<CharacterState>(cardEffectParams.targets);
        var roomManager = cardEffectParams.roomManager;
        var heroManager = cardEffectParams.heroManager;
        var combatManager = cardEffectParams.combatManager;

        // Determine the new spawn point for each target
        for (var i = 0; i < targets.Count; i++)
        {
            var target = targets[i];
            var teamType = target.GetTeamType();

            var oldSpawnPoint = target.GetSpawnPoint();
            var error = BumpError.None;
            SpawnPoint spawnPoint = null;

            // Immobile units and hellforged bosses never move and report ImmobileCharacter, which
            // counts as an attempt.
            if (target.HasStatusEffect("immobile") || target.IsHellforgedBoss())
            {
                error = BumpError.ImmobileCharacter;
            }
            else
            {
                // Check for and remove rooted status.
                if (target.HasStatusEffect("rooted"))
                {
                    // Rooted units lose rooted status instead of moving, and are recorded as
                    // attempts. They skip the rest of this iteration, including the highlight
                    // reset.
                    target.RemoveStatusEffect("rooted", removeAtEndOfTurn: false, 1, true, cardEffectParams.sourceRelic);
                    ascendAttemptCharacters.Add(target);
                    continue;
                }

                // The pyre heart gets neither a spawn point nor an error, so it neither moves,
                // shows a message nor counts as an attempt.
                if (!target.IsPyreHeart())
                {
                    spawnPoint = FindBumpSpawnPoint(target, bumpAmount, roomManager, out error);
                }
            }

            // A partial move can return a spawn point together with an error, so the unit both
            // shows the message and moves.
            if (error != BumpError.None)
            {
                target.ShowNotification(GetErrorMessage(error));
            }

            if (spawnPoint != null)
            {
                // Outer-train bosses are moved by the hero manager, and the spawn point swap below
                // is skipped for them.
                if (target.IsOuterTrainBoss())
                {
                    yield return heroManager.ForceMoveBoss(target, oldSpawnPoint.GetRoomOwner(),
                        spawnPoint.GetRoomOwner(), GetBumpDirection(bumpAmount));
                }
                else
                {
                    if (!cardEffectParams.saveManager.PreviewMode)
                    {
                        // Swapping now, before any animation, lets later targets in this loop see
                        // this slot as taken and the old slot as free when they search for empty
                        // points.
                        oldSpawnPoint.SetCharacterState(null);
                        spawnPoint.SetCharacterState(target);
                        oldSpawnPoint.GetRoomOwner()?.UpdateSpawnPointPositions(teamType);
                        spawnPoint.GetRoomOwner()?.UpdateSpawnPointPositions(teamType);
                        target.SetSpawnPoint(spawnPoint);
                    }
                }
                // Recorded in preview as well, so the preview pass can compute rooms moved.
                ascendingCharacters.Add(target, new CharacterState.SpawnPointAscensionData(oldSpawnPoint, spawnPoint));
            }
            else
            {
                // Only NoRoom, and the error-free pyre heart case, are left out of the attempts.
                if (IsAttempt(error))
                {
                    ascendAttemptCharacters.Add(target);
                }
            }

            if (!cardEffectParams.saveManager.PreviewMode)
            {
                target.GetCharacterUI().SetHighlightVisible(false, default);
            }
        }

        if (cardEffectParams.saveManager.PreviewMode)
        {
            // Update the preview cache for number of rooms moved.
            foreach (var ascendingCharacter in ascendingCharacters)
            {
                var target      = ascendingCharacter.Key;
                var ascendData  = ascendingCharacter.Value;
                var spawnPoint  = ascendData.oldSpawnPoint;

                // Signed room difference; e.g. moving from room 1 to room 3 stores 2, and a
                // downward move gives a negative value.
                var numRoomsMoved = ascendData.newSpawnPoint.GetRoomOwner().GetRoomIndex() -
                                    spawnPoint.GetRoomOwner().GetRoomIndex();
                target.SetPreviewBumpAmount(numRoomsMoved);
            }

            // A preview play ends here, so no animation, stat, room destruction or trigger runs.
            yield break;
        }

        // Update the slot positions in the spawn points so that the unit gets the new position while still in the old spawn area
        foreach (var ascendingCharacter in ascendingCharacters)
        {
            var target      = ascendingCharacter.Key;
            var ascendData  = ascendingCharacter.Value;
            var spawnPoint  = ascendData.oldSpawnPoint;
            var newSpawnPoint = ascendData.newSpawnPoint;
            var teamType    = target.GetTeamType();

            if (!target.IsOuterTrainBoss())
            {
                spawnPoint.GetRoomOwner()?.UpdateSpawnPointPositions(teamType, resetPositions: false);
                newSpawnPoint.GetRoomOwner()?.UpdateSpawnPointPositions(teamType, resetPositions: false);
            }
        }

        // Do the animations and then physically change the parent of the character state
        roomManager.AllowEnchantmentUpdates = false;
        // Each animated unit gets the next skew value for MoveUpDownTrain; outer-train bosses do
        // not use one.
        var ascendAnimationIndexSkew = 0;
        foreach (var ascendingCharacter in ascendingCharacters)
        {
            var target      = ascendingCharacter.Key;
            var ascendData  = ascendingCharacter.Value;
            var oldSpawnPoint = ascendData.oldSpawnPoint;
            var newSpawnPoint = ascendData.newSpawnPoint;

            target.ChatterClearedSignal.Dispatch(true);
            if (target.HasStatusEffect("relentless"))
            {
                // Auto-scroll camera to the boss, get stuff front and centerish
                yield return roomManager.GetRoomUI().SetSelectedRoom(newSpawnPoint.GetRoomOwner().GetRoomIndex(), fromPlayerInput: false);
            }

            if (!target.IsOuterTrainBoss())
            {
                target.MoveUpDownTrain(newSpawnPoint, ascendAnimationIndexSkew, oldSpawnPoint.GetRoomOwner().GetRoomIndex());
                ascendAnimationIndexSkew++;
            }
        }

        foreach (var ascendingCharacter in ascendingCharacters)
        {
            var target      = ascendingCharacter.Key;
            if (target.IsOuterTrainBoss())
            {
                continue;
            }

            // Animations were started without waiting, so waiting on each unit in turn finishes
            // once the slowest one is done.
            yield return new WaitUntil(() => target.IsMovementDone);
        }

        if (!cardEffectParams.saveManager.PreviewMode)
        {
            // Counts only units that moved, not attempts.
            cardEffectParams.saveManager.IncrementRunStat(RunStat.StatType.UnitsBumped, ascendingCharacters.Count);
        }

        // Re-enabled only after every movement has finished, since updates were turned off before
        // the animations started.
        roomManager.AllowEnchantmentUpdates = true;

        foreach (var ascendingCharacter in ascendingCharacters)
        {
            var target      = ascendingCharacter.Key;
            var teamType    = target.GetTeamType();
            var ascendData  = ascendingCharacter.Value;
            var oldSpawnPoint = ascendData.oldSpawnPoint;
            var newSpawnPoint = ascendData.newSpawnPoint;

            // A relentless unit attacks and then destroys every room from its old room up to, but
            // not including, its new room; e.g. from room 1 to room 3 destroys rooms 1 and 2. A
            // downward move runs the loop zero times.
            if (target.HasStatusEffect("relentless"))
            {
                yield return target.DoAttackAnimation(combatManager.GetBalanceData().GetAnimationTimingData());

                var newRoomIndex = newSpawnPoint.GetRoomOwner().GetRoomIndex();
                for (var i = oldSpawnPoint.GetRoomOwner().GetRoomIndex(); i < newRoomIndex; i++)
                {
                    yield return roomManager.GetRoom(i).DestroyRoom();
                }
            }

            if (target.IsOuterTrainBoss())
            {
                continue;
            }

            // Only heroes get the post-move trigger.
            if (teamType == Team.Type.Heroes)
            {
                yield return heroManager.PostAscensionDescensionSingularCharacterTrigger(target, GetBumpDirection(bumpAmount));
            }
        }

        // Failed heroes get the same trigger with the attempt flag set.
        foreach (var ascendAttemptCharacter in ascendAttemptCharacters)
        {
            if (ascendAttemptCharacter.GetTeamType() == Team.Type.Heroes)
            {
                yield return heroManager.PostAscensionDescensionSingularCharacterTrigger(ascendAttemptCharacter, GetBumpDirection(bumpAmount), true);
            }
        }
    }

    private SpawnPoint FindBumpSpawnPoint(CharacterState target, int bumpAmount, RoomManager roomManager, out BumpError bumpError)
    {
        // Walks one room at a time in the bump direction and keeps the last room that had a valid
        // slot. The first blocked room ends the walk with an error, but steps already made still
        // count. A walk that ends in the starting room returns null with SameRoom.
        var currentSpawnPoint = target.GetSpawnPoint();
        var currentRoom = currentSpawnPoint.GetRoomOwner();
        if (currentRoom == null)
        {
            bumpError = BumpError.NoRoom;
            return null;
        }

        var currentRoomIndex = currentRoom.GetRoomIndex();
        var targetSpawnPoint = currentSpawnPoint;

        bumpError = BumpError.None;
        var lastRoomIndex = roomManager.GetNumRooms() - 1;
        // Clamps the amount to the train length; e.g. with 4 rooms an amount of 9 becomes 3 and -9
        // becomes -3.
        bumpAmount = Mathf.Clamp(bumpAmount, -lastRoomIndex, lastRoomIndex);
        var verticalStep = GetBumpDirection(bumpAmount);
        var bumpAmountMagnitude = Mathf.Abs(bumpAmount);
        for (int i = 1; i <= bumpAmountMagnitude; i++)
        {
            // Past either end the index stays on the end room, so the remaining steps test that
            // room again.
            var i2 = Mathf.Clamp(currentRoomIndex + (i * (int)verticalStep), 0, lastRoomIndex);
            var room = roomManager.GetRoom(i2);
            if (!room.IsRoomEnabled())
            {
                bumpError = BumpError.DestroyedRoom;
                break;
            }

            SpawnPoint nextSpawnPoint = null;
            if (target.IsOuterTrainBoss())
            {
                // Outer-train bosses may enter the pyre room only during the Relentless attack
                // phase.
                if (room.GetIsPyreRoom() && target.GetBossState().GetCurrentAttackPhase() != BossState.AttackPhase.Relentless)
                {
                    bumpError = BumpError.BossFurnaceRoom;
                    break;
                }

                nextSpawnPoint = room.GetOuterTrainSpawnPoint();
            }
            else if (target.GetTeamType() == Team.Type.Heroes)
            {
                nextSpawnPoint = room.GetFirstEmptyHeroPoint();
            }
            else if (target.GetTeamType() == Team.Type.Monsters)
            {
                // Monsters can never enter the pyre room.
                if (room.GetIsPyreRoom())
                {
                    bumpError = BumpError.FurnaceRoom;
                    break;
                }

                nextSpawnPoint = room.GetFirstEmptyMonsterPoint();
            }

            // Also reached for a target on neither team, since no slot is looked up for it.
            if (nextSpawnPoint == null)
            {
                bumpError = BumpError.FullRoom;
                break;
            }

            targetSpawnPoint = nextSpawnPoint;
        }

        // targetSpawnPoint starts as the current point, so if no step succeeds the room index
        // equals the start and SameRoom follows.
        var newRoomIndex = targetSpawnPoint != null ? targetSpawnPoint.GetRoomOwner().GetRoomIndex() : currentRoomIndex;

        if (newRoomIndex == currentRoomIndex)
        {
            bumpError = BumpError.SameRoom;
            return null;
        }

        return targetSpawnPoint;
    }

    /// <summary>
    /// An int range wholly above zero is Up and one wholly below zero is Down; otherwise the single
    /// parameter decides, and zero counts as Down.
    /// </summary>
    private static BumpDirection GetBumpDirection(CardEffectData cardEffectData)
    {
        if (cardEffectData.GetUseIntRange())
        {
            if (cardEffectData.GetParamMinInt() > 0)
            {
                return BumpDirection.Up;
            }
            else if (cardEffectData.GetParamMaxInt() < 0)
            {
                return BumpDirection.Down;
            }
        }

        return cardEffectData.GetParamInt() > 0 ? BumpDirection.Up : BumpDirection.Down;
    }

    private static BumpDirection GetBumpDirection(int bumpAmount)
    {
        // Zero counts as Down.
        return bumpAmount <= 0 ? BumpDirection.Down : BumpDirection.Up;
    }

    private static bool IsAttempt(BumpError bumpError)
    {
        switch (bumpError)
        {
            case BumpError.SameRoom:
            case BumpError.FurnaceRoom:
            case BumpError.DestroyedRoom:
            case BumpError.FullRoom:
            case BumpError.BossFurnaceRoom:
            case BumpError.ImmobileCharacter:
                return true;
            default:
                return false;
        }
    }

    public string GetTooltipBaseKey(CardEffectState cardEffectState)
    {
        var bumpDirection = GetBumpDirection(this.cachedState.GetSourceCardEffectData());
        // Produces the type name plus the direction, e.g. CardEffectBump_Up.
        return $"{"CardEffectBump"}_{bumpDirection.ToString()}";
    }

    public enum BumpError
    {
        None = 0,
        NoRoom,
        SameRoom,
        FurnaceRoom,
        DestroyedRoom,
        FullRoom,
        BossFurnaceRoom,
        ImmobileCharacter
    }
}
