/*
 * Spawns one or two kinds of monster into a room's monster spawn points. TestEffect and
 * ApplyEffect share IsEffectFromMonsterDeath, which treats a monster self-target that holds a
 * spawn point as a spawn at that monster's slot. ApplyEffect works out a start slot and a
 * relic-adjusted count capped by free points. For each slot it finds or builds a spawner card,
 * creates the monster and applies an optional upgrade. At the end it recenters the room, or in
 * preview mode shifts the points.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix;
using UnityEngine;

public sealed class CardEffectSpawnMonster : CardEffectBase
{
	/// <summary>
	/// Set on the first loop pass of ApplyEffect to that pass's new monster, which may be null.
	/// </summary>
	private CharacterState spawnedMonster;

	public CharacterState GetSpawnedMonster() => spawnedMonster;

	/// <summary>
	/// True only when the self target is on the monsters team, a selected room exists and the self
	/// target holds a spawn point; that point is handed back for use as the spawn slot.
	/// </summary>
	private bool IsEffectFromMonsterDeath(CardEffectParams cardEffectParams, out SpawnPoint spawnPoint)
	{
		spawnPoint = null;
		RoomState selectedRoom = cardEffectParams.GetSelectedRoom();
		if (cardEffectParams.selfTarget != null && cardEffectParams.selfTarget.GetTeamType().HasFlag(Team.Type.Monsters) && selectedRoom != null)
		{
			spawnPoint = cardEffectParams.selfTarget.GetSpawnPoint();
		}
		return spawnPoint != null;
	}

	public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
	{
		if (IsEffectFromMonsterDeath(cardEffectParams, out var _))
		{
			// For a spawn from a monster, placement is not checked; only an enabled room is
			// required.
			return cardEffectParams.GetSelectedRoom()?.IsRoomEnabled() ?? true;
		}
		// Size comes from the played card, else from the configured character, else 1, and feeds
		// the monster manager's placement check.
		int size = ((cardEffectParams.playedCard != null) ? cardEffectParams.playedCard.GetSize() : (cardEffectState.GetParamCharacterData()?.GetSize() ?? 1));
		return cardEffectParams.monsterManager.GetCanSpawnMonster(cardEffectParams.selectedRoom, cardEffectParams.dropLocation, size);
	}

	public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
	{
		SaveManager saveManager = cardEffectParams.saveManager;
		// A drop location targets its own slot; without one, monsters go to the back slot and the
		// loop looks up no spawn point.
		SpawnMode spawnMode = ((cardEffectParams.dropLocation != null) ? SpawnMode.SelectedSlot : SpawnMode.BackSlot);
		RoomState room = cardEffectParams.GetSelectedRoom();
		int spawnIndex = 0;
		if (spawnMode == SpawnMode.SelectedSlot)
		{
			spawnIndex = cardEffectParams.dropLocation.GetIndexInRoom();
		}
		bool addCardlessStatus = false;
		int numSpawnPointsShifted = 0;
		if (IsEffectFromMonsterDeath(cardEffectParams, out var fromMonsterSpawnPoint))
		{
			addCardlessStatus = true;
			// ShiftSpawnPoints returns how many points moved, and the start slides back by that
			// many, floored at 0: slot 3 with 2 shifted starts at slot 1.
			spawnIndex = fromMonsterSpawnPoint.GetIndexInRoom();
			numSpawnPointsShifted = room.ShiftSpawnPoints(Team.Type.Monsters, spawnIndex);
			spawnIndex = Mathf.Max(spawnIndex - numSpawnPointsShifted, 0);
			spawnMode = SpawnMode.SelectedSlot;
			CharacterState characterState = fromMonsterSpawnPoint.GetCharacterState();
			// A dead occupant records its last spawn point and is detached, which frees the slot;
			// a null occupant skips this because a lifted null comparison is false.
			if (characterState?.GetHP() <= 0)
			{
				characterState.SetLastKnownSpawnPoint();
				characterState.RemoveFromSpawnPoint();
			}
		}
		// Effects with no parent card also mark their spawns cardless.
		if (cardEffectState.GetParentCardState() == null)
		{
			addCardlessStatus = true;
		}
		// This recentering runs only when points actually shifted and preview mode is off.
		if (!saveManager.PreviewMode && numSpawnPointsShifted > 0)
		{
			yield return cardEffectParams.roomManager.GetRoomUI().CenterCharacters(room, fromMonsterSpawnPoint != null, false, true);
		}
		CharacterData characterData = cardEffectState.GetParamCharacterData();
		CharacterData paramAdditionalCharacterData = cardEffectState.GetParamAdditionalCharacterData();
		RelicManager relicManager = cardEffectParams.relicManager;
		bool hasAdditionalCharacter = paramAdditionalCharacterData != null;
		// Each kind's count is the integer parameter, at least 1, adjusted by relics; the second
		// kind's count is 0 when it isn't configured.
		int numSpawns = relicManager.GetUnitSpawnCountModifiedByRelics(characterData, Mathf.Max(cardEffectState.GetParamInt(), 1), Team.Type.Monsters);
		int numSpawns2 = (hasAdditionalCharacter ? relicManager.GetUnitSpawnCountModifiedByRelics(paramAdditionalCharacterData, Mathf.Max(cardEffectState.GetParamInt(), 1), Team.Type.Monsters) : 0);
		int remainingSpawnPointCount = room.GetRemainingSpawnPointCount(Team.Type.Monsters);
		// The total is capped by the free monster points: 2 + 2 requested with 3 free gives 3.
		numSpawns = Mathf.Min(numSpawns + numSpawns2, remainingSpawnPointCount);
		int numSpawned = 0;
		// Stops at the requested count or at the floor's spawn point count, whichever comes first;
		// a missing point is skipped but still uses up an index of the range.
		for (int spawnPointIndex = spawnIndex; spawnPointIndex < spawnIndex + numSpawns && spawnPointIndex < saveManager.GetNumSpawnPointsPerFloor(); spawnPointIndex++)
		{
			SpawnPoint spawnPoint = null;
			if (spawnMode != SpawnMode.BackSlot)
			{
				spawnPoint = room.GetMonsterPoint(spawnPointIndex);
				if (spawnPoint == null)
				{
					continue;
				}
			}
			CharacterState newMonster = null;
			bool paramBool = cardEffectState.GetParamBool();
			// The bool parameter drops the played card as spawner, which forces the lookup below.
			CardState spawnerCard = (paramBool ? null : cardEffectParams.playedCard);
			if (fromMonsterSpawnPoint != null && spawnerCard != null)
			{
				// For a spawn from a monster, each new monster gets its own copy of the played
				// card rather than sharing one.
				spawnerCard = CardManager.CopyCardState(spawnerCard, cardEffectParams.relicManager, saveManager, cardEffectParams.allGameData, cardEffectParams.combatManager.GetCardManager().GetCardStatistics());
			}
			CharacterData characterData2 = characterData;
			// The second kind fills the later half: with 3 in total, numSpawns / 2 is 1, so the
			// first monster is the main kind and the next two are the additional one.
			if (hasAdditionalCharacter && numSpawned >= numSpawns / 2)
			{
				characterData2 = paramAdditionalCharacterData;
			}
			if (spawnerCard == null)
			{
				List<CardData> allCardData = cardEffectParams.allGameData.GetAllCardData();
				foreach (CardData item in allCardData)
				{
					// Falls back to the first spawner card in all game data whose spawned
					// character ID matches; if none matches, the monster is created with no
					// spawner card.
					if (!(item != null) || !item.IsSpawnerCard() || !(item.GetSpawnCharacterData() != null) || item.GetSpawnCharacterData().GetID() != characterData2.GetID())
					{
						continue;
					}
					spawnerCard = new CardState();
					spawnerCard.Setup(item, cardEffectParams.relicManager, saveManager, true);
					break;
				}
			}
			List<string> additionalStatuses = null;
			// Every monster after the first gets the "cardless" status, and so do all of them when
			// the spawn comes from a monster or has no parent card.
			if (addCardlessStatus || numSpawned > 0)
			{
				additionalStatuses = new List<string>();
				additionalStatuses.Add("cardless");
			}
			yield return cardEffectParams.monsterManager.CreateMonsterState(characterData2, spawnerCard, cardEffectParams.selectedRoom, delegate(CharacterState character)
			{
				newMonster = character;
			}, spawnMode, spawnPoint, null, false, null, additionalStatuses);
			CardUpgradeData paramCardUpgradeData = cardEffectState.GetParamCardUpgradeData();
			// The upgrade goes onto the monster. Outside preview it is also added to the spawner
			// card as a temporary modifier, and the card's text is refreshed.
			if (newMonster != null && paramCardUpgradeData != null)
			{
				CardUpgradeState cardUpgradeState = new CardUpgradeState();
				cardUpgradeState.Setup(paramCardUpgradeData);
				yield return newMonster.ApplyCardUpgrade(cardUpgradeState, fromSpawn: false);
				if (spawnerCard != null && !saveManager.PreviewMode)
				{
					spawnerCard.GetTemporaryCardStateModifiers().AddUpgrade(cardUpgradeState);
					spawnerCard.UpdateCardBodyText();
				}
			}
			if (numSpawned == 0)
			{
				spawnedMonster = newMonster;
			}
			numSpawned++;
		}
		// In preview mode the points are shifted with index -1 instead of the room being
		// recentered.
		if (!saveManager.PreviewMode)
		{
			yield return cardEffectParams.roomManager.GetRoomUI().CenterCharacters(room, fromMonsterSpawnPoint != null, false, true);
		}
		else
		{
			room.ShiftSpawnPoints(Team.Type.Monsters, -1);
		}
	}

	/// <summary>
	/// The card text is the configured character's card text, built with the parent card, the
	/// relics and the save manager.
	/// </summary>
	public override string GetCardText(CardEffectState cardEffectState, RelicManager relicManager = null)
	{
		cardEffectState.GetParamCharacterData().GetCharacterCardText(out var characterTextString, cardEffectState.GetParentCardState(), relicManager, cardEffectState.SaveManager);
		return characterTextString;
	}
}
