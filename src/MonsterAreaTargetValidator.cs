/*
 * Lists the monster-side spawn points that a held card could be dropped on, and decides whether a
 * chosen point accepts that card. GetTargetsFromRoom rebuilds one shared list on each call from
 * the room's monster spawn points. IsValidTarget checks the room and the card, then asks
 * MonsterManager.GetCanSpawnMonster before it allows a drop. Both highlight methods do nothing.
 */
using System;
using System.Collections.Generic;

public sealed class MonsterAreaTargetValidator : TargetValidator
{
	/// <summary>
	/// This one list is reused by every GetTargetsFromRoom call and handed to the caller, so a list
	/// returned earlier is cleared and refilled by the next call.
	/// </summary>
	private List<TargetWrapper> targets = new List<TargetWrapper>(3);

	public MonsterAreaTargetValidator(CardSelectionBehaviour selectionBehaviour) : base(selectionBehaviour)
	{
		// Empty
	}

	
	private void SetTargetWrapper(List<TargetWrapper> targets, RoomState room, Int32 index)
	{
		SpawnPointUI spawnPointUI = room.GetSpawnPointUIAtIndex(index, global::Team.Type.Monsters);
		TargetWrapper countAddedTargets = new TargetWrapper();
		countAddedTargets.SetParamSpawnPointUI(spawnPointUI);
		// Inserting at index 0 leaves the list in reverse index order: indices 0, 1 and 2 end up
		// stored as 2, 1, 0.
		targets.Insert(0, countAddedTargets);
	}

	private void AddNoneMonstersTarget(List<TargetWrapper> targets, RoomState room)
	{
		if (room != null)
		{
			SetTargetWrapper(targets, room, 0);
		}
	}

	private void AddForMultipleMonsterTargets(List<TargetWrapper> targets, RoomState room)
	{
		if (room == null)
		{
			return;
		}

		// One more than the monster count, so a room with two monsters yields three targets, for
		// points 0, 1 and 2.
		Int32 numRoomPositions = room.GetNumCharacters(global::Team.Type.Monsters, true) + 1;
		for (Int32 i = 0; i < numRoomPositions; i++)
		{
			SetTargetWrapper(targets, room, i);
		}
	}

	public override List<TargetWrapper> GetTargetsFromRoom(RoomState room, CombatManager combatManager, RoomTargetingUI targetingUI)
	{
		targets.Clear();

		// Early out if we don't have a card
		if (activeCard == null)
		{
			return targets;
		}

		if (room == null || !room.HasCharacters(global::Team.Type.Monsters, true))
		{
			// A room with no monsters still yields one target, at point 0; a null room yields an
			// empty list.
			AddNoneMonstersTarget(targets, room);
		}
		else
		{
			AddForMultipleMonsterTargets(targets, room);
		}

		return targets;
	}

	public override void HighlightDropTarget(RoomTargetingUI targetingUI, SelectionStyle highlightColor, SpawnPointUI spawnPointUITarget, RoomState selectedRoom)
	{
		// Empty
	}

	public override void HighlightPossibleTargets(RoomTargetingUI targetingUI, SelectionStyle highlightColor, List<TargetWrapper> spawnPointTargets, RoomState selectedRoom)
	{
		HighlightDropTarget(targetingUI, highlightColor, null, selectedRoom);
	}

	public override Boolean IsValidTarget(CombatManager combatManager, MonsterManager monsterManager, RoomState selectedRoom, SpawnPointUI selectedSpawnPointUI, Boolean roomInFocus, Func<CharacterState, Boolean> characterValidator = null)
	{
		if (selectedRoom == null || selectedSpawnPointUI == null || activeCard == null || !selectedRoom.IsRoomEnabled() || selectedRoom.GetIsPyreRoom())
		{
			return false;
		}

		SpawnPoint spawnPoint = selectedSpawnPointUI.GetParentSpawnPoint();
		if (spawnPoint == null)
		{
			return false;
		}

		Boolean isSpawnerCard = this.IsSpawnerCard();
		// Non-spawner cards pass size 0 here, but the final check rejects them anyway.
		Int32 cardSize = isSpawnerCard ? this.GetActiveCard().GetSize(ignoreTempUpgrade: false) : 0;
		Boolean canSpawnMonster = monsterManager.GetCanSpawnMonster(selectedRoom.GetRoomIndex(), spawnPoint, cardSize);
		Boolean isMonsterPoint = selectedRoom.IsMonsterPoint(spawnPoint);

		return isSpawnerCard && canSpawnMonster && isMonsterPoint;
	}
}
