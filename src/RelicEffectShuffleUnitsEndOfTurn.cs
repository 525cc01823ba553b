/*
 * At end of turn, the floor positions of movable characters within a room are randomly swapped,
 * monsters first and then heroes. TestEffect counts movable characters and lets the effect run
 * when a count exceeds one. Each team's pass selects the room in the UI, then pairs each
 * not-yet-moved unit with a random other unit and exchanges their spawn points. It then refreshes
 * positions, waits for the movement time and reports each unit as rearranged. Both lists are
 * reused fields that are cleared before each fill.
 */
using System.Collections;
using System.Collections.Generic;

public sealed class RelicEffectShuffleUnitsEndOfTurn : RelicEffectBase, IEndOfTurnRelicEffect
{
    /// <summary>
    /// Shared scratch list, filled by TestEffect and again by each TryShuffleTeamInRoom call, so
    /// its contents reflect only the latest fill.
    /// </summary>
    private List<CharacterState> allTargets = new List<CharacterState>();
    private List<CharacterState> shuffledUnits = new List<CharacterState>();

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
    }

    public bool TestEffect(EndOfTurnRelicEffectParams relicEffectParams)
    {
        int heroTargetsCount = 0;
        
        allTargets.Clear();
        // With a null room, nothing is added and both counts stay 0, so the test fails.
        relicEffectParams.roomState?.AddMovableCharactersToList(allTargets, Team.Type.Monsters);
        int monsterTargetsCount = allTargets.Count;

        // Heroes are appended to the same list, so heroTargetsCount is monsters plus heroes. For
        // example, one monster and one hero give counts of 1 and 2, so the test passes, but
        // TryShuffleTeamInRoom then skips both teams.
        relicEffectParams.roomState?.AddMovableCharactersToList(allTargets, Team.Type.Heroes);
        heroTargetsCount = allTargets.Count;

        return monsterTargetsCount > 1 || heroTargetsCount > 1;
    }

    public IEnumerator ApplyEffect(EndOfTurnRelicEffectParams relicEffectParams)
    {
        yield return TryShuffleTeamInRoom(
            relicEffectParams.roomState,
            Team.Type.Monsters,
            relicEffectParams.relicManager,
            relicEffectParams.roomManager,
            relicEffectParams.saveManager.GetActiveTiming().MovementTime);
        
        yield return TryShuffleTeamInRoom(relicEffectParams.roomState,
            Team.Type.Heroes,
            relicEffectParams.relicManager,
            relicEffectParams.roomManager,
            relicEffectParams.saveManager.GetActiveTiming().MovementTime);
    }

    private IEnumerator TryShuffleTeamInRoom(RoomState roomState, Team.Type team, RelicManager relicManager, RoomManager roomManager,
        float movementTime)
    {
        allTargets.Clear();
        roomState.AddMovableCharactersToList(allTargets, team);

        // A team with fewer than two movable units is left alone, since there is no partner to
        // swap with.
        if (allTargets.Count > 1)
        {
            //wait to visualize swap in the ui
            yield return roomManager.GetRoomUI().SetSelectedRoom(roomState.GetRoomIndex(), false);
            yield return ShuffleUnitsInRoom(allTargets, relicManager, roomState, movementTime);
        }
    }

    private IEnumerator ShuffleUnitsInRoom(List<CharacterState> units, RelicManager relicManager, RoomState roomState,
        float movementTime)
    {
        // Tracks units already moved in this pass, so each unit starts a swap at most once.
        shuffledUnits.Clear();
        
        for (int i = 0; i < units.Count; ++i)
        {
            CharacterState firstChar = units[i];
            if (shuffledUnits.Contains(firstChar)) { continue; }
            
            // Redraws until a different unit comes up, which relies on the count of at least two
            // checked by the caller. The partner may already have moved: with A, B and C, A swaps
            // with B, then C swaps with A or B.
            CharacterState secondChar = firstChar;
            while (secondChar == firstChar)
            {
                secondChar = units[RandomManager.Range(0, units.Count, RngId.Battle)];
            }

            // Spawn points are exchanged through a temporary copy. For example, A in slot 0 and B
            // in slot 2 end up in slots 2 and 0.
            SpawnPoint firstUnitSpawnPoint = firstChar.GetSpawnPoint();
            firstChar.SetSpawnPoint(secondChar.GetSpawnPoint(), true);
            secondChar.SetSpawnPoint(firstUnitSpawnPoint, true);
            shuffledUnits.Add(firstChar);
            shuffledUnits.Add(secondChar);
            // One notification per swap, shown on the first unit of the pair.
            NotifyRelicTriggered(relicManager, firstChar);
        }
        
        // Positions are refreshed once for both teams after all swaps. The wait lets the movement
        // play before floor-rearranged reactions run for every unit in the list.
        roomState.UpdateSpawnPointPositions(Team.Type.Heroes | Team.Type.Monsters, -1, false);

        yield return CoreUtil.WaitForSecondsOrBreak(movementTime);
        foreach (CharacterState characterState in units)
        {
            yield return relicManager.CharacterFloorRearranged(characterState);
        }
    }
}
