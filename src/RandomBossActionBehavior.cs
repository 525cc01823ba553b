/*
 * Picks a random room for a boss action from every room but the last, using the boss actions
 * random stream. If the visit record shows candidate rooms left unvisited for at least two turns,
 * the choice is limited to those. The static helpers are also used by other behaviors and by boss
 * movement.
 */
using System.Collections.Generic;

public class RandomBossActionBehavior : IBossActionBehavior
{
    private static readonly int FORCE_ROOM_CHOICE_TURN_THRESHOLD = 2;
    
    public void Setup(BossActionData actionData)
    {
       
    }
    
    public bool CanExecute(RoomManager roomManager)
    {
        // At least two rooms are needed, because the last room is never a candidate.
        return roomManager.GetNumRooms() - 1 > 0;
    }

    public int SelectRoom(RoomManager roomManager, List<int> roomVisitedCount, int currentRoomIndex)
    {
        // currentRoomIndex is not passed on, so the boss may pick the room it is already in.
        return SelectRandomRoom(roomManager, roomVisitedCount);
    }

    public static int SelectRandomRoom(RoomManager roomManager, List<int> visitedRoomRecord, int currentRoomIndex = -1)
    {
        return SelectRandomRoom(GetPossibleRooms(roomManager, currentRoomIndex), visitedRoomRecord, currentRoomIndex);
    }
    
    public static int SelectRandomRoom(List<int> possibleRooms, List<int> visitedRoomRecord, int currentRoomIndex)
    {
        // If there is a room that hasn't been visited recently, we force the boss to visit that room.  
        if (visitedRoomRecord != null)
        {
            List<int> newRooms = new List<int>();
            for (int i = 0; i < visitedRoomRecord.Count; i++)
            {
                // Only rooms that are also candidates count. Example: record [2, 0, 3] with
                // candidates [0, 1] leaves only room 0.
                if (visitedRoomRecord[i] >= FORCE_ROOM_CHOICE_TURN_THRESHOLD && possibleRooms.Contains(i))
                {
                    newRooms.Add(i);
                }
            }

            if (newRooms.Count > 0)
            {
                return newRooms[RandomManager.Range(0, newRooms.Count, RngId.BossActions)];
            }
        }
        
        return possibleRooms[RandomManager.Range(0, possibleRooms.Count, RngId.BossActions)];
    }
    
    private static List<int> GetPossibleRooms(RoomManager roomManager, int currentRoom = -1)
    {
        List<int> result = new List<int>();
        for (int i = 0; i < roomManager.GetNumRooms() - 1; i++)
        {
            result.Add(i);
        }

        // Removing -1 finds nothing, so by default every candidate stays.
        result.Remove(currentRoom);
        
        return result;
    }
}
