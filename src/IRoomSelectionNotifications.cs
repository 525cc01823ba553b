/*
 * Called when room selection moves between two indices, with the selection mode.
 */
using UnityEngine;

public interface IRoomSelectionNotifications
{
    void RoomSelectionChanged(int prevSelection, int newSelection, RoomState.SelectionMode mode);
}
