/*
 * Target validator that accepts nothing: it never reports a valid target, draws no highlights, and
 * always returns the same empty target list whatever the room or combat state.
 */
using System;
using System.Collections.Generic;

public sealed class UnselectedTargetValidator : TargetValidator
{
	public UnselectedTargetValidator(CardSelectionBehaviour selectionBehaviour) : base(selectionBehaviour)
	{
	}

	public override List<TargetValidator.TargetWrapper> GetTargetsFromRoom(RoomState room, CombatManager combatManager, RoomTargetingUI targetingUI)
	{
		// Returns the shared field rather than a new list, so every call yields the same instance;
		// anything a caller adds to it shows up in later results.
		return this.targets;
	}

	public override void HighlightDropTarget(RoomTargetingUI targetingUI, SelectionStyle highlightColor, SpawnPointUI spawnPointUITarget, RoomState selectedRoom)
	{
	}

	public override void HighlightPossibleTargets(RoomTargetingUI targetingUI, SelectionStyle highlightColor, List<TargetValidator.TargetWrapper> spawnPointTargets, RoomState selectedRoom)
	{
	}

	public override bool IsValidTarget(CombatManager combatManager, MonsterManager monsterManager, RoomState selectedRoom, SpawnPointUI selectedSpawnPointUI, bool roomInFocus, Func<CharacterState, bool> characterValidator = null)
	{
		return false;
	}

	private List<TargetValidator.TargetWrapper> targets = new List<TargetValidator.TargetWrapper>(0);
}
