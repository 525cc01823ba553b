/*
 * Tracks the monsters in combat and runs their spawning, removal, preview handling and per-phase
 * triggers. CreateMonsterState picks a spawn point, instantiates and sets up the character, and
 * adds it to activeMonsters. It then applies queued status effects and fires spawn, food and
 * after-spawn triggers through CombatManager. RemoveCharacter hands the shared activeMonsters and
 * removeMonsters lists to the character, and ProcessRemovals later destroys whatever
 * removeMonsters holds. In preview mode, read from SaveManager, spawned units stay hidden and
 * dying units get previewIgnoreMonsters instead of being removed; listeners registered through
 * AddCharactersNotification receive added, removed and status-effect notifications.
 */
using I2.Loc;
using LansaLix;
using LansaLix.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed class MonsterManager : MonoBehaviour, ICharacterManager, IProvider, IClient
{
	/// <summary>
	/// Cheat id counter, reset to 0 in Start. A normal spawn takes the current value and increments
	/// it, while a preview spawn takes its negation and leaves it unchanged.
	/// </summary>
	private static Int32 MonsterCheatId;

	// Injected manager dependencies.
	[SerializeField]
	private RoomManager roomManager;
	[SerializeField]
	private CombatManager combatManager;
	[SerializeField]
	private CardManager cardManager;
	[SerializeField]
	private HeroManager heroManager;
	[SerializeField]
	private SceneVFXManager sceneVfxManager;
	[SerializeField]
	private CameraControls gameCamera;
	[SerializeField]
	private RoomUI roomUI;

	// Configured prefabs.
	[SerializeField]
	private GameObject defaultCharacterPrefab;
	[SerializeField]
	private GameObject spawnVFXPrefab;
	[SerializeField]
	private List<CharacterDeathVFX> deathVFXPrefabs;
	[SerializeField]
	private GameObject energyGainEffectPrefab;
	[SerializeField]
	private GameObject displayIconPrefab;
	[SerializeField]
	private Ediface ediface;

	/// <summary>
	/// Iterated by the Send notification methods in order. Entries are appended at runtime by
	/// AddCharactersNotification and removed by matching the listener reference.
	/// </summary>
	[SerializeField]
	private List<ICharacterNotificationsContainer> charactersNotifications;

	/// <summary>
	/// When set, GetCanSpawnMonster treats the target room as never full.
	/// </summary>
	private Boolean overrideIgnoreCapacity;

	// Initialized during game load.
	private GameVFXManager vfxManager;
	private SoundManager soundManager;
	private StatusEffectManager statusEffectManager;
	private AssetLoadingManager assetLoadingManager;
	private RelicManager relicManager;
	private PopupNotificationManager popupNotificationManager;
	private SaveManager saveManager;

	// The current active monsters in combat.
	private List<CharacterState> activeMonsters = new List<CharacterState>();
	/// <summary>
	/// Passed to InnerCharacterDeath during preview. FilterIgnoredCharacters strips these
	/// characters from caller lists, and ClearPreviewList empties it.
	/// </summary>
	private List<CharacterState> previewIgnoreMonsters = new List<CharacterState>();
	/// <summary>
	/// Passed to the characters' HideUnit and RemoveCharacter calls; whatever those calls leave in
	/// it is destroyed and cleared by ProcessRemovals.
	/// </summary>
	private List<CharacterState> removeMonsters = new List<CharacterState>();
	/// <summary>
	/// Scratch list shared by the three room-combat phase coroutines. Each one clears and refills
	/// it before iterating, so running two of them interleaved would change the list during a
	/// foreach.
	/// </summary>
	private List<CharacterState> toProcessCharacters = new List<CharacterState>();
	/// <summary>
	/// Scratch list for the AfterSpawnEnchant pass at the end of CreateMonsterState.
	/// </summary>
	private List<CharacterState> toProcessCharactersCMS = new List<CharacterState>();
	/// <summary>
	/// Status id and stack count pairs queued by AddSpawningStatusEffect. They are applied to the
	/// next monster that CreateMonsterState sets up, then cleared; EndTurn also clears them.
	/// </summary>
	private List<LansaLix.Core.Tuple<String, Int32>> spawningStatusEffects = new List<LansaLix.Core.Tuple<String, Int32>>();
	/// <summary>
	/// Non-null only while OnFoodSpawn triggers run for a just-spawned food unit, so trigger code
	/// can read it through GetLastSpawnedMorsel.
	/// </summary>
	private CharacterState lastSpawnedMorsel;
	/// <summary>
	/// Scratch list for the living-character branch of DoesCharacterPassSubtypeCheck; cleared at
	/// the start of every call.
	/// </summary>
	private List<CharacterState> toProcessSubtypeCharacters = new List<CharacterState>();

	/// <summary>
	/// Nesting depth of running CreateMonsterState coroutines. Every exit path decrements it, and
	/// the food-spawn step runs only at depth 1.
	/// </summary>
	private Int32 creatingMonsterState;

	#region Initialization

	#region Unity Callbacks
	private void Start()
	{
		// Registers with the injector so other clients can map this manager; the cheat id counter
		// restarts from 0.
		DepInjector.AddProvider(this);
		MonsterCheatId = 0;
	}


	public void AddCharactersNotification(ICharacterNotifications listener)
	{
		if (listener != null)
		{
			charactersNotifications.Add(new ICharacterNotificationsContainer { Result = listener });
		}
	}

	public void RemoveCharactersNotification(ICharacterNotifications listener)
	{
		// Removes every container that holds this listener, so a listener added twice is removed
		// completely.
		charactersNotifications.RemoveAll(c => c.Result == listener);
	}

	#region System Callbacks

	public void SetVFXManager(GameVFXManager setVfxManager)
	{
		vfxManager = setVfxManager;

		// Creates a pool for the spawn VFX prefab and, through SetupDeathVfx, one for each
		// configured death VFX prefab.
		vfxManager.SetupVfxPool(this.spawnVFXPrefab);
		SetupDeathVfx();
	}

	public void SetSoundManager(SoundManager setSoundManager)
	{
		soundManager = setSoundManager;
	}

	public void SetOverrideIgnoreCapacity(Boolean setOverrideIgnoreCapacity)
	{
		overrideIgnoreCapacity = setOverrideIgnoreCapacity;
	}

	private void OnDestroy()
	{
		DepInjector.Remove<MonsterManager>(this);

		// Destroys any characters still queued in removeMonsters.
		ProcessRemovals();
	}
	#endregion

	#endregion


	#region IClient Interface Implementation

	public void NewProviderAvailable(IProvider provider)
	{
		DepInjector.MapProvider<StatusEffectManager>(provider, ref statusEffectManager);
		DepInjector.MapProvider<AssetLoadingManager>(provider, ref assetLoadingManager);
		DepInjector.MapProvider<RelicManager>(provider, ref relicManager);
		DepInjector.MapProvider<PopupNotificationManager>(provider, ref popupNotificationManager);
		DepInjector.MapProvider<SaveManager>(provider, ref saveManager);
	}

	public void NewProviderFullyInstalled(IProvider newProvider)
	{
		// Empty
	}

	public void ProviderRemoved(IProvider removeProvider)
	{
		// Empty
	}
	#endregion
	#endregion

	#region Access to Monsters

	public Int32 GetNumCharacters()
	{
		return activeMonsters.Count;
	}

	public void SetCharacterPreviewState(CharacterState.CombatPreviewState previewState)
	{
		// Empties previewIgnoreMonsters before the state changes.
		ClearPreviewList();
		Boolean didPreviewDeletion = false;
		// Walks backwards so that RemoveAt does not skip the next element. Off and On remove units
		// that were spawned in preview mode; Calculating only enables previews and removes
		// nothing.
		for (Int32 i = activeMonsters.Count - 1; i >= 0; --i)
		{
			Boolean doesPreviewDeletion = false;
			CharacterState character = activeMonsters[i];
			if (previewState == CharacterState.CombatPreviewState.Off)
			{
				character.DisableCombatPreviews();
				doesPreviewDeletion = character.SpawnedInPreviewMode;
			}
			else if (previewState == CharacterState.CombatPreviewState.Calculating)
			{
				character.EnableCombatPreviews();
			}
			else if (previewState == CharacterState.CombatPreviewState.On)
			{
				character.ShowCombatPreviewResults();
				doesPreviewDeletion = character.SpawnedInPreviewMode;
			}

			if (doesPreviewDeletion)
			{
				// The unit leaves activeMonsters first; HideUnit then receives removeMonsters,
				// which ProcessRemovals drains once the loop has finished.
				activeMonsters.RemoveAt(i);
				character.SetAdditionalInformationHidden(true);
				character.RemoveFromSpawnPoint();
				character.HideUnit(removeMonsters);
				didPreviewDeletion = true;
			}
		}

		if (didPreviewDeletion)
		{
			ProcessRemovals();
		}
	}

	public void ClearPreviewCharacterStates()
	{
		ClearPreviewList();
		Boolean didPreviewDeletion = false;
		// Same backward removal of preview-spawned units as SetCharacterPreviewState, but without
		// changing any unit's preview display.
		for (Int32 i = activeMonsters.Count - 1; i >= 0; --i)
		{
			CharacterState character = activeMonsters[i];
			if (character.SpawnedInPreviewMode)
			{
				activeMonsters.RemoveAt(i);
				character.SetAdditionalInformationHidden(true);
				character.RemoveFromSpawnPoint();
				character.HideUnit(removeMonsters);
				didPreviewDeletion = true;
			}
		}

		if (didPreviewDeletion)
		{
			ProcessRemovals();
		}
	}

	public CharacterState GetCharacter(Int32 atIndex)
	{
		// There is no bounds check, so atIndex must be below GetNumCharacters.
		return activeMonsters[atIndex];
	}

	public GameObject GetDefaultCharacterPrefab()
	{
		return defaultCharacterPrefab;
	}

	public CharacterState Cheat_GetCharacterById(Int32 id)
	{
		// Linear search that returns the first character with a matching CheatId, or null if none
		// matches.
		for (Int32 i = 0; i < GetNumCharacters(); i++)
		{
			CharacterState character = GetCharacter(i);
			if (character?.CheatId == id)
			{
				return character;
			}
		}

		return null;
	}

	public void AddCharactersInTowerToList(List<CharacterState> outCharacters)
	{
		if (outCharacters == null)
		{
			Log.Error(LogGroups.Gameplay, "AddCharactersInTowerToList expects a non-NULL list parameter!");
			return;
		}

		// Passes allowDead: false for every room and appends to the caller's list without clearing
		// it.
		Int32 numRooms = roomManager.GetNumRooms();
		for (Int32 roomIndex = 0; roomIndex < numRooms; ++roomIndex)
		{
			roomManager.GetRoom(roomIndex).AddCharactersToList(outCharacters, Team.Type.Monsters, allowDead: false);
		}
	}

	public void AddCharactersInRoomToList(List<CharacterState> outCharacters, Int32 roomIndex)
	{
		if (outCharacters == null)
		{
			Log.Error(LogGroups.Gameplay, "AddCharactersInRoomToList expects a non-NULL list parameter!");
			return;
		}

		RoomState room = roomManager.GetRoom(roomIndex);
		// A null room adds nothing to the list.
		if (room != null)
		{
			room.AddCharactersToList(outCharacters, Team.Type.Monsters, allowDead: false);
		}
	}

	public Int32 GetStacksOfStatusEffect(String statusId)
	{
		Int32 numStacks = 0;
		// Sums stacks over all active monsters; for example, stacks of 2, 0 and 3 give 5.
		foreach (CharacterState character in activeMonsters)
		{
			numStacks += character.GetStatusEffectStacks(statusId);
		}

		return numStacks;
	}
	public Boolean DoesCharacterPassSubtypeCheck(CharacterData character, SubtypeData subtypeData)
	{
		// A missing or none subtype accepts every character.
		if (subtypeData == null || subtypeData.IsNone)
		{
			return true;
		}

		// While the all-subtypes relic is active, any character data passes.
		RelicEffectMonstersAreAllSubtypes monsterAreAllSubtypesEffect = relicManager.GetRelicEffect<RelicEffectMonstersAreAllSubtypes>();
		if (monsterAreAllSubtypesEffect != null)
		{
			return true;
		}

		List<SubtypeData> subtypes = character.GetSubtypes();
		if (subtypes != null)
		{
			// Matches subtypes by Key rather than by reference; null subtype lists fail.
			String subtypeDataKey = subtypeData.Key;
			foreach (SubtypeData subtype in subtypes)
			{
				if (subtype.Key == subtypeDataKey)
				{
					return true;
				}
			}
		}

		return false;
	}

	public Boolean DoesCharacterPassSubtypeCheck(CharacterState character, SubtypeData subtype)
	{
		// A living character passes only if AddCharactersWithSubtypeToList selects it, which also
		// requires it to be in activeMonsters. A dead character is tested directly with the same
		// rules.
		toProcessSubtypeCharacters.Clear();

		if (subtype == null || subtype.IsNone)
		{
			// With no subtype, everything except a pyre heart passes.
			return !character.IsPyreHeart();
		}

		if (character.IsAlive)
		{
			AddCharactersWithSubtypeToList(toProcessSubtypeCharacters, subtype);
			return toProcessSubtypeCharacters.Contains(character);
		}

		Boolean monstersAreAllSubtypes = relicManager.GetRelicEffect<RelicEffectMonstersAreAllSubtypes>() != null;

		if (subtype.IsPyre)
		{
			// A pyre subtype matches only a pyre heart that carries it, even while the relic is
			// active.
			return character.GetHasSubtype(subtype) && character.IsPyreHeart();
		}

		return character.GetHasSubtype(subtype) || (monstersAreAllSubtypes && !character.IsPyreHeart());
	}

	public void AddCharactersWithSubtypeToList(List<CharacterState> outCharacters, SubtypeData subtype)
	{
		// A null relicManager counts as no relic.
		Boolean monstersAreAllSubtypes = relicManager?.GetRelicEffect<RelicEffectMonstersAreAllSubtypes>() != null;
		Boolean subtypeIsPyre = subtype.IsPyre;
		foreach (CharacterState monster in activeMonsters)
		{
			// Pyre subtypes select pyre hearts that carry the subtype. Any other subtype selects
			// carriers, plus every monster that is not a pyre heart while the all-subtypes relic
			// is active.
			if (subtypeIsPyre)
			{
				if (monster.GetHasSubtype(subtype) && monster.IsPyreHeart())
				{
					outCharacters.Add(monster);
				}
			}
			else if (monster.GetHasSubtype(subtype) || (monstersAreAllSubtypes && !monster.IsPyreHeart()))
			{
				outCharacters.Add(monster);
			}
		}
	}

	public CharacterState GetLastSpawnedMorsel()
	{
		return lastSpawnedMorsel;
	}
	#endregion

	public IEnumerator RemoveAllCharactersAtScenarioEnd()
	{
		// Walks backwards because RemoveCharacter is handed activeMonsters. Each removal coroutine
		// finishes before the next one starts.
		for (Int32 i = activeMonsters.Count - 1; i >= 0; i--)
		{
			CharacterState character = activeMonsters[i];
			Log.Verbose(LogGroups.Gameplay, $"Removing character {character} - IsDead: {character.IsDead}");
			
			yield return RemoveCharacter(character, false, false);
		}
	}

	public void AddCharactersSpawnedByCardToList(List<CharacterState> outCharacters, CardState cardState)
	{
		for (Int32 i = 0; i < activeMonsters.Count; ++i)
		{
			if (activeMonsters[i].GetSpawnerCard() == cardState)
			{
				outCharacters.Add(activeMonsters[i]);
			}
		}
	}

	public void ClearPreviewList()
	{
		previewIgnoreMonsters.Clear();
	}

	#region Having Monsters

	public IEnumerator RemoveCharacter(CharacterState removeCharacter, Boolean death, Boolean vanishUnit, Boolean isLastDeathInSet = false, Boolean ignoreTriggers = false, Boolean doNotFullyRemove = false, Boolean fireRemovedSignal = false)
	{
		// In preview mode the unit is not really removed: InnerCharacterDeath receives
		// previewIgnoreMonsters, and no removed notification is sent.
		if (saveManager.PreviewMode)
		{
			yield return removeCharacter.InnerCharacterDeath(death, previewIgnoreMonsters, ignoreTriggers);
			yield break;
		}

		// The character's own removal gets the shared lists; characters it puts into
		// removeMonsters are destroyed only when ProcessRemovals runs.
		yield return removeCharacter.RemoveCharacter(death, vanishUnit, activeMonsters, removeMonsters, roomUI, isLastDeathInSet, ignoreTriggers, doNotFullyRemove, fireRemovedSignal);

		// Allow destroyed access to send the removed notifications, then block access once it's done
		removeCharacter.SetAllowDestroyedAccess(true);
		yield return SendRemovedNotifications(removeCharacter, removeCharacter.GetSpawnPoint());
		removeCharacter.SetAllowDestroyedAccess(false);
	}

	public void FilterIgnoredCharacters(List<CharacterState> otherList)
	{
		// Does nothing outside preview mode. Walks backwards so that RemoveAt does not skip
		// entries.
		if (!saveManager.PreviewMode)
		{
			return;
		}

		for (Int32 i = otherList.Count - 1; i >= 0; i--)
		{
			if (previewIgnoreMonsters.Contains(otherList[i]))
			{
				otherList.RemoveAt(i);
			}
		}
	}

	public void SpawnVfxAtPosition(CharacterState characterState, Vector3 deathVFXPos)
	{
		if (saveManager.PreviewMode)
		{
			return;
		}

		// GetDeathVFXPrefab returns null when no entry matches the death type. Because of the
		// early return, the PreviewMode argument passed to SpawnVfx is always false.
		GameObject vfxPrefab = GetDeathVFXPrefab(characterState.GetDeathType());
		vfxManager.SpawnVfx(vfxPrefab, deathVFXPos, saveManager.PreviewMode);
	}

	#endregion

	#region Notification Callbacks

	public IEnumerator SendAddedNotifications(CharacterState addedCharacter, CardState fromCard)
	{
		// Listeners run in registration order, and each one's coroutine completes before the next
		// listener is called.
		foreach (ICharacterNotificationsContainer charactersNotification in charactersNotifications)
		{
			yield return charactersNotification.Result.CharacterAdded(addedCharacter, fromCard);
		}
	}

	private IEnumerator SendRemovedNotifications(CharacterState removedCharacter, SpawnPoint usedPoint)
	{
		foreach (ICharacterNotificationsContainer charactersNotification in charactersNotifications)
		{
			yield return charactersNotification.Result.CharacterRemoved(removedCharacter, usedPoint);
		}
	}

	public void SendStatusEffectAppliedNotifications(CharacterState characterState, StatusEffectState statusEffectState, Boolean spawnEffect = false)
	{
		foreach (ICharacterNotificationsContainer charactersNotification in charactersNotifications)
		{
			charactersNotification.Result.CharacterStatusEffectApplied(characterState, statusEffectState, spawnEffect);
		}
	}
	#endregion

	public Ediface GetEdiface()
	{
		return ediface;
	}

	public void AddSpawningStatusEffect(StatusEffectStackData statusEffectStack, Int32 statusEffectStackCount)
	{
		// Only the id and count are stored; the queue waits for the next CreateMonsterState.
		spawningStatusEffects.Add(new LansaLix.Core.Tuple<String, Int32>(statusEffectStack.statusId, statusEffectStackCount));
	}

	public Boolean GetCanSpawnMonster(Int32 selectedRoom, SpawnPoint targetSpawnLocation, Int32 characterSize)
	{
		// To spawn someone, we need to be in a room that allows spawning at the targetSpawnLocation and the room can't be full
		if (targetSpawnLocation != null)
		{
			// With a target point, the spawn needs a monster point and a room that does not report
			// WillBeAtCapacity for this size. For example, a point that is not a monster point
			// returns false even when the room has space.
			RoomState room = roomManager.GetRoom(selectedRoom);
			if (room != null)
			{
				Boolean isMonsterPoint = room.IsMonsterPoint(targetSpawnLocation);
				Boolean isRoomFull = room.WillBeAtCapacity(global::Team.Type.Monsters, characterSize);
				if (overrideIgnoreCapacity)
				{
					isRoomFull = false;
				}

				return isMonsterPoint && !isRoomFull;
			}
		}

		// NOTE: This is legacy code for "the slot currently sitting in the back row" or overflow spawns
		Boolean hasFreeSpawnPoint = roomManager.GetFirstEmptyMonsterPoint(selectedRoom) != null;
		return hasFreeSpawnPoint;
	}

	public IEnumerator CreateMonsterState(CharacterData monsterData, CardState spawnerCard, Int32 selectedRoom, Action<CharacterState> afterCharacterCreated, SpawnMode spawnMode = SpawnMode.FrontSlot, SpawnPoint spawnLocation = null, Action<CharacterState> onCharacterStateCreated = null, Boolean recruitedUnit = false, CharacterData originalCharacterData = null, List<String> startingStatusEffects = null, Boolean isCardless = false)
	{
		// Every early exit below decrements this counter before yield break, keeping the depth
		// balanced.
		creatingMonsterState++;

		// Get the room where the monster will spawn
		RoomState room = roomManager.GetRoom(selectedRoom);
		// A missing room, or one with no monster spawn points left, ends the spawn before anything
		// is created.
		if (room == null || room.GetRemainingSpawnPointCount(Team.Type.Monsters) == 0)
		{
			Log.Warning(LogGroups.Gameplay, $"No remaining spawn points. Cannot spawn {monsterData.GetName()}, spawn mode {spawnMode}, preview mode {saveManager.PreviewMode}");
			creatingMonsterState--;
			yield break;
		}
		
		SpawnPoint targetSpawnLocation = null;
		// If we're prepared to spawn a monster the first open spawn point in a room, then look for that
		if (spawnMode == SpawnMode.FrontSlot)
		{
			targetSpawnLocation = roomManager.GetFirstEmptyMonsterPoint(selectedRoom);
		}
		else if (spawnMode == SpawnMode.BackSlot)
		{
			targetSpawnLocation = roomManager.GetFirstEmptyMonsterPointFromBack(selectedRoom);
		}
		else if (spawnMode == SpawnMode.SelectedSlot)
		{
			// Try to use the spawnLocation - if it's not empty, search for a nearby empty location
			targetSpawnLocation = roomManager.GetNextDropLocation(spawnLocation, selectedRoom);
		}

		if (targetSpawnLocation == null)
		{
			Log.Warning(LogGroups.Gameplay, $"Cannot find free spawn point for {monsterData.GetName()}, spawn mode {spawnMode}, preview mode {saveManager.PreviewMode}");
		}

		// A point with no owning room is rejected too, because that room is used for shifting and
		// for the after-spawn triggers.
		if (targetSpawnLocation == null || targetSpawnLocation.GetRoomOwner() == null)
		{
			creatingMonsterState--;
			yield break;
		}

		GameObject newMonster = InstantiateCharacter(monsterData);
		if (newMonster == null)
		{
			creatingMonsterState--;
			yield break;
		}

		CharacterState newMonsterState = newMonster.GetComponent<CharacterState>();
		// Negating both the x scale and the x position mirrors the sprite around its parent; for
		// example, a local x of 0.5 becomes -0.5.
		if (recruitedUnit)
		{
			// Recruited minion sprites need to be flipped around
			Vector3 recruitSpriteScale = newMonsterState.GetCharacterUI().transform.localScale;
			recruitSpriteScale.x *= -1;
			newMonsterState.GetCharacterUI().transform.localScale = recruitSpriteScale;

			Vector3 recruitedSpritePosition = newMonsterState.GetCharacterUI().transform.localPosition;
			recruitedSpritePosition.x *= -1;
			newMonsterState.GetCharacterUI().transform.localPosition = recruitedSpritePosition;
		}

		// Runs before the state joins activeMonsters and before Setup.
		onCharacterStateCreated?.Invoke(newMonsterState);

		// Added before Setup, so the new monster is already in activeMonsters during its own setup
		// and spawn triggers.
		activeMonsters.Add(newMonsterState);

		// With the counter at 4, a normal spawn gets cheat id 4 and moves the counter to 5; a
		// preview spawn gets -4 and leaves the counter at 4.
		CharacterState.CharacterStateSetup setup = new CharacterState.CharacterStateSetup()
		{
			cheatId = saveManager.PreviewMode ? (-MonsterCheatId) : (MonsterCheatId++),
			characterData = monsterData,
			originalCharacterData = originalCharacterData,
			spawnerCard = spawnerCard,
			characterTeam = Team.Type.Monsters,
			characterManager = this,
			combatManager = combatManager,
			preferencesManager = saveManager.GetPreferencesManager(),
			statusEffectManager = statusEffectManager,
			vfxManager = vfxManager,
			sceneVfxManager = sceneVfxManager,
			relicManager = relicManager,
			soundManager = soundManager,
			roomManager = roomManager,
			saveManager = saveManager,
			gameCamera = gameCamera,
			popupNotificationManager = popupNotificationManager,
			displayIconPrefab = displayIconPrefab,
			characterSprite = CharacterData.GetSpriteFromCharacterPrefab(newMonster),
			isRecruitedUnit = recruitedUnit,
		};

		RoomState roomState = targetSpawnLocation.GetRoomOwner();
		if (saveManager.PreviewMode == false)
		{
			// Code can only reach this line when characters that will spawn during combat actually get spawned,
			// it means they're no longer previewing
			roomState.UnsetPreviewCharacterSpawningPoint();
		}
		else
		{
			// Preview spawns stay invisible.
			newMonsterState.SetVisible(false);
		}

		// Spawn points for this mode are shifted before Setup places the character at
		// targetSpawnLocation.
		roomState.ShiftSpawnPointsAfterMonsterSpawn(spawnMode, targetSpawnLocation);
		yield return newMonsterState.Setup(setup, targetSpawnLocation, new CharacterState.SetupVfxData(this.spawnVFXPrefab, saveManager.PreviewMode), saveManager.PreviewMode);
		
		if (isCardless)
		{
			newMonsterState.AddStatusEffect("cardless", 1);
		}
		newMonsterState.GetCharacterUI().DisplayCheatIds(combatManager.CheatUnitInfoEnabled);

		// Camera shake and the synthesis-variant marking happen only for real spawns; the first
		// unit synthesis upgrade found is enough to mark the UI.
		if (saveManager.PreviewMode == false)
		{
			gameCamera?.Shake(saveManager.GetCameraShakeEnabled(), 0.2f, 0.3f, 100, 180f);

			if (spawnerCard != null)
			{
				foreach (CardUpgradeState cardUpgrade in spawnerCard.GetCardStateModifiers().GetCardUpgrades())
				{
					if (cardUpgrade.IsUnitSynthesisUpgrade())
					{
						newMonsterState.MarkUIAsHellforgedVariant(true);
						break;
					}
				}
			}
		}

		// Queued effects go to this monster only and are then cleared, so they never carry over to
		// a later spawn.
		for (Int32 i = 0; i < spawningStatusEffects.Count; ++i)
		{
			newMonsterState.AddStatusEffect(spawningStatusEffects[i].Item1, spawningStatusEffects[i].Item2);
		}
		spawningStatusEffects.Clear();

		if (startingStatusEffects != null)
		{
			// Each id is applied with one stack, once for each time it appears in the list.
			foreach (String statusId in startingStatusEffects)
			{
				newMonsterState.AddStatusEffect(statusId, 1);
			}
		}

		CardStatistics cardStatistics = cardManager.GetCardStatistics();
		cardStatistics.OnCharacterAdded(newMonsterState);
		// addOnce lets the death signal detach itself once it has fired.
		newMonsterState.AddDeathSignal(cardStatistics.OnCharacterDeath, addOnce: true);

		// Covenant effects run before the unit's own OnSpawn, and afterCharacterCreated runs only
		// after both.
		yield return newMonsterState.OnSpawnCovenantEffects(spawnerCard);
		yield return newMonsterState.OnSpawn(spawnerCard);
		afterCharacterCreated?.Invoke(newMonsterState);
		
		// A unit that died during its spawn effects does not notify the others.
		if (newMonsterState.IsAlive)
		{
			// Fire a signal for all other existing characters saying a new one has spawned: this is for relics and status effects that 
			// need to trigger from a unit spawning.  
			// Copy the list so we can spawn if that changes the list
			List<CharacterState> listCopy = new List<CharacterState>(activeMonsters);
			foreach (CharacterState character in listCopy)
			{
				if (character != newMonsterState && character.IsAlive)
				{
					yield return character.OnOtherCharacterSpawned(newMonsterState, this, heroManager);
				}
			}
		}

		// Only the outermost spawn of a living food unit runs this step. Spawns started from these
		// triggers run at depth 2 and skip it, so lastSpawnedMorsel is not overwritten while the
		// triggers run.
		if (creatingMonsterState == 1 && newMonsterState.IsAlive && CombatFeederRules.GetIsFoodUnit(newMonsterState))
		{
			lastSpawnedMorsel = newMonsterState;

			List<CharacterState> roomCharacters = new List<CharacterState>();
			AddCharactersInRoomToList(roomCharacters, newMonsterState.GetCurrentRoomIndex());

			foreach (CharacterState character in roomCharacters)
			{
				// Each monster's OnFoodSpawn trigger runs to completion before the next one is
				// queued.
				yield return combatManager.QueueAndRunTrigger(character, CharacterTriggerData.Trigger.OnFoodSpawn);
			}
			lastSpawnedMorsel = null;
		}

		// now that we're done with spawning, do effects that should start after characters are all spawned
		toProcessCharactersCMS.Clear();
		// Every monster in the spawn room gets AfterSpawnEnchant queued, not only the new one, and
		// the queue runs once for all of them.
		roomState.AddCharactersToList(toProcessCharactersCMS, Team.Type.Monsters);
		foreach (CharacterState character in toProcessCharactersCMS)
		{
			combatManager.QueueTrigger(character, CharacterTriggerData.Trigger.AfterSpawnEnchant);
		}
		yield return combatManager.RunTriggerQueue();
		toProcessCharactersCMS.Clear();

		creatingMonsterState--;
	}

	private GameObject InstantiateCharacter(CharacterData characterData)
	{
		GameObject monsterPrefab = null;
		// When the data has no prefab variant, it falls back to the default prefab and logs a
		// missing-art error.
		if (characterData.HasCharacterPrefabVariant())
		{
			monsterPrefab = characterData.GetCharacterPrefabVariant();
		}
		else
		{
			monsterPrefab = defaultCharacterPrefab;
			characterData.LogCharacterArtMissingError();
		}

		// Creates the instance with no parent and instantiateInWorldSpace set to false.
		return assetLoadingManager.Instantiate(monsterPrefab, parent: null, instantiateInWorldSpace: false);
	}

	public IEnumerator PostRoomCombat(Int32 roomIndex, BalanceData.TimingData timingData)
	{
		Log.Verbose(LogGroups.Gameplay, $"Entering monster PostRoomCombat phase for room {roomIndex}");

		// Only living monsters of the room run PostCombat, one after another in list order.
		toProcessCharacters.Clear();
		roomManager.GetRoom(roomIndex).AddCharactersToList(toProcessCharacters, Team.Type.Monsters);
		foreach (CharacterState character in toProcessCharacters)
		{
			if (character.IsAlive)
			{
				yield return character.PostCombat(timingData, roomUI);
			}
		}
	}

	public IEnumerator RoomCombatAlmostComplete(Int32 roomIndex, BalanceData.TimingData timingData)
	{
		Log.Verbose(LogGroups.Gameplay, $"Entering monster RoomCombatAlmostComplete phase for room {roomIndex}");

		// Same pattern as PostRoomCombat, but each living monster runs AlmostPostRoomCombat.
		toProcessCharacters.Clear();
		roomManager.GetRoom(roomIndex).AddCharactersToList(toProcessCharacters, Team.Type.Monsters);
		foreach (CharacterState character in toProcessCharacters)
		{
			if (character.IsAlive)
			{
				yield return character.AlmostPostRoomCombat(timingData);
			}
		}
	}

	public IEnumerator RoomCombatComplete(Int32 roomIndex, BalanceData.TimingData timingData)
	{
		Log.Verbose(LogGroups.Gameplay, $"Entering monster RoomCombatComplete phase for room {roomIndex}");

		// Same pattern again, with each living monster running PostRoomCombat.
		toProcessCharacters.Clear();
		roomManager.GetRoom(roomIndex).AddCharactersToList(toProcessCharacters, Team.Type.Monsters);
		foreach (CharacterState character in toProcessCharacters)
		{
			if (character.IsAlive)
			{
				yield return character.PostRoomCombat(timingData);
			}
		}
	}

	public IEnumerator PreCombat(BalanceData.TimingData timingData)
	{
		Log.Verbose(LogGroups.Gameplay, "Entering monster PreCombat phase");

		// Queues a non-replayable PreCombat trigger for every active monster, then runs the queue
		// once.
		for (Int32 i = 0; i < activeMonsters.Count; ++i)
		{
			combatManager.QueueTrigger(activeMonsters[i], CharacterTriggerData.Trigger.PreCombat, true, true, new CharacterState.FireTriggersData{ isReplayable = false });
		}

		yield return combatManager.RunTriggerQueue();
	}

	public IEnumerator EndTurnPreHandDiscard(BalanceData.TimingData timingData)
	{
		Log.Verbose(LogGroups.Gameplay, "Entering monster EndTurnPreHandDiscard phase");

		// Queues the trigger for every active monster, then runs the whole queue once.
		for (Int32 i = 0; i < activeMonsters.Count; ++i)
		{
			combatManager.QueueTrigger(activeMonsters[i], CharacterTriggerData.Trigger.EndTurnPreHandDiscard);
		}

		yield return combatManager.RunTriggerQueue();
	}

	public void EndTurn()
	{
		for (Int32 i = 0; i < activeMonsters.Count; ++i)
		{
			activeMonsters[i].EndTurn();
		}

		// Also discards any spawn status effects that were queued this turn but never used.
		spawningStatusEffects.Clear();
	}
	public IEnumerator DoOnTeamTurnBeginEffects()
	{
		Log.Verbose(LogGroups.Gameplay, "Monster team turn begin effects");
		// Queues OnTeamTurnBegin for each active monster, then runs the queue once.
		foreach (CharacterState monster in activeMonsters)
		{
			combatManager.QueueTrigger(monster, CharacterTriggerData.Trigger.OnTeamTurnBegin);
		}
		yield return combatManager.RunTriggerQueue();
	}

	public Team.Type GetTeamType()
	{
		return Team.Type.Monsters;
	}

	public void OnSpawnPointChanged(CharacterState characterState, SpawnPoint prevPoint, SpawnPoint newPoint)
	{
		roomManager.OnSpawnPointChanged(characterState, prevPoint, newPoint);
	}

	public void ProcessRemovals()
	{
		// Null entries and entries whose gameObject is gone are skipped. Each remaining one is
		// marked Destroyed before Unity's Destroy, and the list is cleared afterwards in every
		// case.
		for (Int32 i = 0; i < removeMonsters.Count; i++)
		{
			if (removeMonsters[i] != null && removeMonsters[i].gameObject != null)
			{
				Log.Verbose(LogGroups.Gameplay, $"Destroying character: {removeMonsters[i]}");
				removeMonsters[i].SetDestroyedState(CharacterState.DestroyedState.Destroyed);
				Destroy(removeMonsters[i].gameObject);
			}
		}
		removeMonsters.Clear();
	}

	public void UnhoverCharacterStats()
	{
		foreach (CharacterState character in activeMonsters)
		{
			GameObjectUtil.OrNull(character)?.GetCharacterUI().UnhoverCharacterStats();
		}
	}

	public void SetCharacterStatsInteractable(Boolean interactable)
	{
		foreach (CharacterState character in activeMonsters)
		{
			GameObjectUtil.OrNull(character)?.GetCharacterUI().SetInteractable(interactable);
		}
	}

	private GameObject GetDeathVFXPrefab(CharacterDeathVFX.Type type)
	{
		// Returns the first entry whose type matches, or null if none does.
		foreach (CharacterDeathVFX deathVfx in deathVFXPrefabs)
		{
			if (deathVfx.type == type)
			{
				return deathVfx.deathVfxPrefab;
			}
		}

		return null;
	}

	private void SetupDeathVfx()
	{
		// One pool per configured death VFX prefab, so each prefab listed is pooled once per
		// entry.
		foreach (CharacterDeathVFX deathVfx in deathVFXPrefabs)
		{
			vfxManager.SetupVfxPool(deathVfx.deathVfxPrefab);
		}
	}
}
