/*
 * Called when its room becomes selected or deselected, and is given the card manager.
 */
using UnityEngine;

public interface IRoomStateRoomSelectedModifier
{
    void RoomSelectionChanged(bool roomSelected, CardManager cardManager);
}
