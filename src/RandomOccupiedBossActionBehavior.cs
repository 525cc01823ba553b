/*
 * Picks a random room among those holding characters of the configured team type, using the same
 * staleness rule as the plain random behavior. If no room qualifies, it falls back to a random
 * pick from all rooms except the current one and the last.
 */
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;

public class RandomOccupiedBossActionBehavior : IBossActionBehavior
{
    public void Setup(BossActionData actionData)
    {
        _teamType = actionData.GetParamTeamType();
    }
    
    public bool CanExecute(RoomManager roomManager)
    {
        // Occupancy is ignored here; an empty board is handled by the fallback in SelectRoom.
        return roomManager.GetNumRooms() - 1 > 0;
    }

    public int SelectRoom(RoomManager roomManager, List<int> visitedRoomRecord, int currentRoomIndex)
    {
        List<int> availableRooms = GetAvailableRooms(roomManager);

        if (availableRooms.Count == 0)
        {
            Log.Debug(LogGroups.Gameplay, "Trying to select a room for an action that we can't execute.");
            return RandomBossActionBehavior.SelectRandomRoom(roomManager, visitedRoomRecord, currentRoomIndex);
        }

        // The current room is not removed from the occupied list, so the boss can target its own
        // room.
        return RandomBossActionBehavior.SelectRandomRoom(availableRooms, visitedRoomRecord, currentRoomIndex);
    }

    private List<int> GetAvailableRooms(RoomManager roomManager)
    {
        List<int> result = new List<int>();
        for (int i = 0; i < roomManager.GetNumRooms() - 1; i++)
        {
            if (roomManager.GetRoom(i).HasCharacters(_teamType, false))
            {
                result.Add(i);
            }
        }
        return result;
    }
    
    private Team.Type _teamType;
}
