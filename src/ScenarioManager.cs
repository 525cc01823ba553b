/*
 * Drives the start and end of a scenario. It registers itself as a provider and receives the save,
 * relic, player and card-statistics managers, which it uses alongside its serialized scene
 * managers. StartNewScenario is a coroutine. It rebuilds the rooms, creates a ScenarioState,
 * zeroes energy, applies start-of-scenario relic effects, enables the gameplay managers and then
 * starts combat. StopScenario disables those managers again and waits for all characters to be
 * removed. SetupWithoutScenario only rebuilds the rooms and the room selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LansaLix.Logging;
using UnityEngine;

public sealed class ScenarioManager : MonoBehaviour, IProvider, IClient
{
    [SerializeField]
	private HeroManager heroManager;

	[SerializeField]
	private MonsterManager monsterManager;

	[SerializeField]
	private CardManager cardManager;

	[SerializeField]
	private RoomManager roomManager;

	[SerializeField]
	private CombatManager combatManager;

	[SerializeField]
	private RoomUI roomUI;

	private ScenarioData scenarioData;

	private ScenarioState scenarioState;

	private SaveManager saveManager;

	private RelicManager relicManager;

	private PlayerManager playerManager;

	private CardStatistics cardStatistics;

	private void Start()
	{
		DepInjector.AddProvider(this);
	}

	private void OnDestroy()
	{
		DepInjector.Remove(this);
	}

	public void NewProviderAvailable(IProvider provider)
	{
		provider.MapProvider(ref saveManager);
		provider.MapProvider(ref relicManager);
		provider.MapProvider(ref playerManager);
		provider.MapProvider(ref cardStatistics);
	}

	/// <summary>
	/// Clears each manager reference that the removed provider had supplied.
	/// </summary>
	public void ProviderRemoved(IProvider removeProvider)
	{
		removeProvider.UnmapProvider(ref saveManager);
		removeProvider.UnmapProvider(ref relicManager);
		removeProvider.UnmapProvider(ref playerManager);
		removeProvider.UnmapProvider(ref cardStatistics);
	}

	public void NewProviderFullyInstalled(IProvider provider)
	{
	}

	public void SetupWithoutScenario()
	{
		Log.Verbose(LogGroups.Gameplay, "Running ScenarioManager.SetupWithoutScenario");
		SetupRooms();
		roomManager.InitializeRoomSelection();
	}

	public IEnumerator StartNewScenario(ScenarioData data)
	{
		Log.Verbose(LogGroups.Gameplay, "Starting new scenario " + data.GetBattleName());
		scenarioData = data;
		SetupRooms();
		// Constructing the state rolls the treasure unit count into the scenario's spawn pattern.
		scenarioState = new ScenarioState(scenarioData, saveManager);
		saveManager.CacheDeckState();
		cardManager.SetupCards();
		roomManager.InitializeRoomSelection();
		// Brings energy to zero so that ScenarioState.Start below leaves exactly the scenario's
		// starting energy.
		playerManager.RemoveEnergy(playerManager.GetEnergy());
		saveManager.GeneratePostBattleRewards();
		RelicEffectParams relicEffectParams = new RelicEffectParams
		{
			relicManager = relicManager,
			roomManager = roomManager,
			cardManager = cardManager,
			monsterManager = monsterManager,
			heroManager = heroManager,
			playerManager = playerManager,
			combatManager = combatManager,
			saveManager = saveManager
		};
		scenarioState.Start(heroManager, playerManager, saveManager);
		// Waits for every start-of-scenario relic effect before the managers are enabled and
		// combat begins.
		yield return relicManager.ApplyTimingRelicEffects<IStartOfScenarioRelicEffect>(relicEffectParams);
		cardManager.enabled = true;
		roomManager.enabled = true;
		monsterManager.enabled = true;
		heroManager.enabled = true;
		combatManager.StartCombat(data);
	}

	private void SetupRooms()
	{
		// Walks backwards so that removing a room does not shift the indices still to be visited.
		for (int i = roomManager.GetNumRooms() - 1; i >= 0; i--)
		{
			roomManager.RemoveEmptyRoom(i);
		}
		// Always four rooms: indices 0 to 2 get the default room, and index 3 gets the treasure
		// room.
		for (int i = 0; i < 4; i++)
		{
			RoomData roomData = saveManager.GetDefaultRoom();
			if (i == 3)
			{
				roomData = saveManager.GetDefaultTreasureRoom();
			}
			roomManager.AddRoom(roomData);
		}
	}

	public IEnumerator StopScenario()
	{
		Log.Verbose(LogGroups.Gameplay, "Stopping scenario");
		cardManager.enabled = false;
		roomManager.enabled = false;
		monsterManager.enabled = false;
		heroManager.enabled = false;
		// Heroes are removed first, then monsters, each waited on in turn.
		yield return heroManager.RemoveAllCharactersAtScenarioEnd();
		yield return monsterManager.RemoveAllCharactersAtScenarioEnd();
		roomUI.ClearSelectedRoom();
		cardManager.OnScenarioCompleteReset();
		cardManager.UpdatePersistentEffects();
		cardStatistics.OnBattleEnd();
		RelicManager.RelicAdded.Dispatch(new List<RelicState>(), null, Team.Type.Heroes);
	}
}
