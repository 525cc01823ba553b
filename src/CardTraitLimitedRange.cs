/*
 * Lets the card be played only in the pyre room or in the room whose index is one below the
 * pyre's; anywhere else it reports Unplayable. The hand and play checks run the same test, so a
 * pyre at index 3 allows rooms 3 and 2.
 */
using LansaLix;

public sealed class CardTraitLimitedRange : CardTraitState
{
	public override bool GetIsPlayableFromHand(CardManager cardManager, RoomManager roomManager, out CardSelectionBehaviour.SelectionError selectionError)
	{
		int selectedRoom = roomManager.GetSelectedRoom();
		RoomState room = roomManager.GetRoom(selectedRoom);
		if (room == roomManager.GetPyreRoom() || selectedRoom == roomManager.GetPyreRoom().GetRoomIndex() - 1)
		{
			selectionError = CardSelectionBehaviour.SelectionError.None;
			return true;
		}
		selectionError = CardSelectionBehaviour.SelectionError.Unplayable;
		return false;
	}

	public override bool GetIsPlayableFromPlay(CardManager cardManager, RoomManager roomManager, out CardSelectionBehaviour.SelectionError selectionError)
	{
		int selectedRoom = roomManager.GetSelectedRoom();
		RoomState room = roomManager.GetRoom(selectedRoom);
		if (room == roomManager.GetPyreRoom() || selectedRoom == roomManager.GetPyreRoom().GetRoomIndex() - 1)
		{
			selectionError = CardSelectionBehaviour.SelectionError.None;
			return true;
		}
		selectionError = CardSelectionBehaviour.SelectionError.Unplayable;
		return false;
	}

	public override string GetCardText()
	{
		return LocalizeTraitKey("CardTraitLimitedRange_CardText");
	}
}
