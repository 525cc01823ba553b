/// <summary>
/// Boss action with three calls: Setup from data, a CanExecute check, and SelectRoom, which returns
/// a room index.
/// </summary>
public interface IBossActionBehavior
{
	void Setup(BossActionData actionData);

	bool CanExecute(RoomManager roomManager);

	int SelectRoom(RoomManager roomManager, System.Collections.Generic.List<int> visitedRoomRecord, int currentRoomIndex);
}
