/*
 * Works out which occupied character slots in a room the active card can target, and highlights
 * them. GetTargetsFromRoom builds the list of candidates to highlight, while IsValidTarget judges
 * one hovered slot by its own checks. Both give no targets or false when no card is active.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class SlotTargetValidator : TargetValidator
{
	List<TargetWrapper> targets = new List<TargetWrapper>();
	List<CharacterState> characters = new List<CharacterState>();

	public SlotTargetValidator(CardSelectionBehaviour selectionBehaviour) : base(selectionBehaviour)
	{
	}

	public override List<TargetWrapper> GetTargetsFromRoom(RoomState room, CombatManager combatManager, RoomTargetingUI targetingUI)
	{
		targets.Clear();

		if (activeCard == null)
		{
			return targets;
		}

		if (room != null)
		{
			characters.Clear();
			combatManager.GetTargetCharacters(characters, activeCard, room);
			// Orders characters left to right by world x, so the target list follows on-screen
			// order; for example x values 3, -1, 2 come out as -1, 2, 3. A null entry compares
			// equal to anything.
			characters.Sort((CharacterState spawnPointA, CharacterState spawnPointB) =>
			{
				if (spawnPointA == null || spawnPointB == null)
				{
					return 0;
				}

				float spawnPointARoundedZ = spawnPointA.transform.position.x;
				float spawnPointBRoundedZ = spawnPointB.transform.position.x;

				return spawnPointARoundedZ <= spawnPointBRoundedZ ? -1 : 1;
			});
			// Characters whose spawn point has no UI in this room are skipped, so the result can
			// be shorter than the character list.
			foreach (CharacterState characterState in characters)
			{
				SpawnPointUI spawnPointUI = room.GetSpawnPointUIFromSpawnPoint(characterState.GetSpawnPoint(false));
				if (spawnPointUI != null)
				{
					TargetWrapper targetWrapper = new TargetWrapper();
					targetWrapper.SetParamSpawnPointUI(spawnPointUI);
					targets.Add(targetWrapper);
				}
			}
		}
		return targets;
	}

	public override void HighlightDropTarget(RoomTargetingUI targetingUI, SelectionStyle highlightColor, SpawnPointUI spawnPointUITarget, RoomState selectedRoom)
	{
		if (spawnPointUITarget != null)
		{
			spawnPointUITarget.SetHighlightEnabled(true, highlightColor.OutlineColor);
		}
	}

	public override void HighlightPossibleTargets(RoomTargetingUI targetingUI, SelectionStyle highlightColor, List<TargetWrapper> spawnPointTargets, RoomState selectedRoom)
	{
		if (spawnPointTargets == null || selectedRoom == null)
		{
			return;
		}

		foreach (TargetWrapper target in spawnPointTargets)
		{
			SpawnPointUI spawnPointUI = target.GetParamSpawnPointUI();

			if (spawnPointUI != null)
			{
				spawnPointUI.SetHighlightEnabled(true, highlightColor.OutlineColor);
			}
		}
	}

	public override bool IsValidTarget(CombatManager combatManager, MonsterManager monsterManager, RoomState selectedRoom, SpawnPointUI selectedSpawnPointUI, bool roomInFocus, System.Func<CharacterState, bool> characterValidator = null)
	{
		if (activeCard == null || selectedSpawnPointUI == null || selectedRoom == null || !selectedRoom.IsRoomEnabled())
		{
			return false;
		}

		SpawnPoint parentSpawnPoint = selectedSpawnPointUI.GetParentSpawnPoint();

		Team.Type targetTeam = activeCard.GetTargetedTeamType();
		bool isCorrectTeam = false;
		// HasFlag lets a card whose team type includes both Heroes and Monsters accept a slot on
		// either side.
		isCorrectTeam = (targetTeam.HasFlag(Team.Type.Heroes) && (selectedRoom.IsHeroPoint(parentSpawnPoint))) ||
						(targetTeam.HasFlag(Team.Type.Monsters) && (selectedRoom.IsMonsterPoint(parentSpawnPoint)));
		bool isValidSpawn = parentSpawnPoint != null;
		bool isSpawnerEnableCard = IsSpawnerCard();
		// The slot must be occupied, and an occupant that is the pyre heart is refused.
		bool isSpawnerEnabled = parentSpawnPoint.GetCharacterState() != null &&
								!parentSpawnPoint.GetCharacterState().IsPyreHeart();
		// A spawner card is never valid here, whatever the slot.
		return isCorrectTeam && isValidSpawn && !isSpawnerEnableCard && isSpawnerEnabled;
	}
}
