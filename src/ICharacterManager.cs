/*
 * Contract for one team's character roster. It offers indexed access by count and index, and
 * lookups that append matching characters to a list the caller supplies, by tower, room, subtype
 * or spawning card. It also handles preview state, notifications and removal. Methods that return
 * IEnumerator are coroutines, so nothing happens until the caller yields or starts them.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix;
using UnityEngine;

public interface ICharacterManager
{
	int GetNumCharacters();

	CharacterState GetCharacter(int atIndex);

	CharacterState Cheat_GetCharacterById(int id);

	/// <summary>
	/// The Add methods append to outCharacters rather than returning a new list, so the caller owns
	/// the list and any entries already in it.
	/// </summary>
	void AddCharactersInTowerToList(List<CharacterState> outCharacters);

	void AddCharactersInRoomToList(List<CharacterState> outCharacters, int roomIndex);

	bool DoesCharacterPassSubtypeCheck(CharacterState character, SubtypeData subtype);

	void AddCharactersWithSubtypeToList(List<CharacterState> outCharacters, SubtypeData subtype);

	void AddCharactersSpawnedByCardToList(List<CharacterState> outCharacters, CardState cardState);

	void SetCharacterPreviewState(CharacterState.CombatPreviewState previewState);

	void ClearPreviewList();

	IEnumerator SendAddedNotifications(CharacterState character, CardState fromCard);

	/// <summary>
	/// The optional flags all default to false, so a plain call sets only death and vanishUnit.
	/// </summary>
	IEnumerator RemoveCharacter(CharacterState removeCharacter, bool death, bool vanishUnit, bool isLastDeathInSet = false, bool ignoreTriggers = false, bool doNotFullyRemove = false, bool fireRemovedSignal = false);

	void FilterIgnoredCharacters(List<CharacterState> otherList);

	Team.Type GetTeamType();

	void OnSpawnPointChanged(CharacterState characterState, SpawnPoint prevPoint, SpawnPoint newPoint);

	void SendStatusEffectAppliedNotifications(CharacterState characterState, StatusEffectState statusEffectState, bool spawnEffect = false);

	Ediface GetEdiface();

	void SpawnVfxAtPosition(CharacterState characterState, Vector3 deathVFXPos);

	void ProcessRemovals();
}
