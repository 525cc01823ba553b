/*
 * Targets the lowest indexed enabled room, excluding the last room, for destruction. It can
 * execute only while such a room exists, and selection ignores the visit record and the current
 * room.
 */
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;

public class RoomDestroyActionBehavior : IBossActionBehavior
{
    public void Setup(BossActionData actionData)
    {
    }

    public bool CanExecute(RoomManager roomManager)
    {
        return GetFirstValidRoom(roomManager) != null;
    }

    public int SelectRoom(RoomManager roomManager, List<int> visitedRoomRecord, int currentRoomIndex)
    {
        RoomState selectedRoom = GetFirstValidRoom(roomManager);

        if (selectedRoom == null)
        {
            Log.Error(LogGroups.Gameplay, "Trying to destroy a NULL room.");
            // CanExecute reports false in this case, and the group's decision loop skips actions
            // that cannot execute.
            return 0;
        }

        return selectedRoom.GetRoomIndex();
    }

    private RoomState GetFirstValidRoom(RoomManager roomManager)
    {
        for (int i = 0; i < roomManager.GetNumRooms() - 1; i++)
        {
            if (roomManager.GetRoom(i).IsRoomEnabled())
            {
                return roomManager.GetRoom(i);
            }
        }

        return null;
    }
}
