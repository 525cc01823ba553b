/*
 * Target validator that lists every hero and monster in a room as targets, sorted left to right by
 * world x position. The keyboard default is the rightmost monster. Highlighting does nothing and
 * every target counts as valid. Both lists are reused across calls, so the returned list is
 * cleared and refilled on the next call.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class ViewCharactersTargetValidator : TargetValidator
{
	private List<TargetWrapper> targets = new List<TargetWrapper>();

	private List<CharacterState> characters = new List<CharacterState>();

	public ViewCharactersTargetValidator(CardSelectionBehaviour selectionBehaviour)
		: base(selectionBehaviour)
	{
	}

	public override List<TargetWrapper> GetTargetsFromRoom(RoomState room, CombatManager combatManager, RoomTargetingUI targetingUI)
	{
		// A null room returns the cleared, empty list.
		targets.Clear();
		if (room != null)
		{
			characters.Clear();
			combatManager.GetHeroManager().AddCharactersInRoomToList(characters, room.GetRoomIndex());
			combatManager.GetMonsterManager().AddCharactersInRoomToList(characters, room.GetRoomIndex());
			foreach (CharacterState character in characters)
			{
				TargetWrapper targetWrapper = new TargetWrapper();
				targetWrapper.SetParamCharacterState(character);
				targets.Add(targetWrapper);
			}
			targets.Sort((TargetWrapper targetA, TargetWrapper targetB) => targetA.GetTargetWorldPosition().x.CompareTo(targetB.GetTargetWorldPosition().x));
		}
		return targets;
	}

	public override int GetKeyboardDefaultTargetIndex(List<TargetWrapper> targets)
	{
		if (targets.Count == 0)
		{
			return -1;
		}
		// Scans leftward from the rightmost target until it finds a monster, stopping at index 0
		// either way. For example, [hero, monster, hero] checks index 2, then returns 1. A room
		// with no monsters returns 0.
		int targetIndex = targets.Count - 1;
		while (targets[targetIndex].GetParamCharacterState().GetTeamType() != Team.Type.Monsters && targetIndex != 0)
		{
			targetIndex--;
		}
		return targetIndex;
	}

	public override void HighlightDropTarget(RoomTargetingUI targetingUI, SelectionStyle highlightColor, SpawnPointUI spawnPointUITarget, RoomState selectedRoom)
	{
	}

	public override void HighlightPossibleTargets(RoomTargetingUI targetingUI, SelectionStyle highlightColor, List<TargetWrapper> spawnPointTargets, RoomState selectedRoom)
	{
	}

	public override bool IsValidTarget(CombatManager combatManager, MonsterManager monsterManager, RoomState selectedRoom, SpawnPointUI selectedSpawnPointUI, bool roomInFocus, System.Func<CharacterState, bool> characterValidator = null)
	{
		return true;
	}
}
