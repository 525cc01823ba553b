/*
 * Places other visible players on the map as pooled presence trains, kept in step with the
 * presence leaderboard once Initialize has supplied both managers. Each frame marks every train
 * stale, moves or creates a train for each player still shown, and then removes the users whose
 * train stayed stale. trainsByUser maps names to trains. battleTrains maps a battle section to the
 * one train that gathers the users there. Emptied trains fade out and return to the pool through
 * ReleaseTrain.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using LansaLix;
using UnityEngine;

public class MapPresenceTrainController : MonoBehaviour
{
	[SerializeField]
	private MapPath mapPath;

	[SerializeField]
	private Transform trainContainer;

	[SerializeField]
	private MapPresenceTrain trainPrefab;

	private PubSubManager pubsubManager;

	private SaveManager saveManager;

	private ObjectPoolPrefabs<MapPresenceTrain> trainPool;

	private Dictionary<int, MapPresenceTrain> battleTrains = new Dictionary<int, MapPresenceTrain>();

	private Dictionary<string, MapPresenceTrain> trainsByUser = new Dictionary<string, MapPresenceTrain>();

	protected void Start()
	{
		trainPool = new ObjectPoolPrefabs<MapPresenceTrain>(trainPrefab, trainContainer, 1u, 5u);
	}

	protected void OnDestroy()
	{
		if (trainPool != null)
		{
			foreach (MapPresenceTrain train in trainPool.toList)
			{
				ReleaseTrain(train);
			}
		}
	}

	protected void Update()
	{
		// Does nothing until Initialize has run with both managers set.
		if (!(pubsubManager == null) && !(saveManager == null))
		{
			foreach (KeyValuePair<string, MapPresenceTrain> entry in trainsByUser)
			{
				entry.Value.Stale = true;
			}
			foreach (PresenceLeaderboard.PlayerPresence playerPresence in pubsubManager.PresenceLeaderboard.GetPlayerPresences().Values)
			{
				// Skips the local player and players whose last event is GameOver or Leave; their
				// trains are then swept as stale.
				if (playerPresence.Visible && !playerPresence.Presence.IsCurrentPlayer && playerPresence.Presence.Event != PubSubPresence.PresenceEvent.GameOver && playerPresence.Presence.Event != PubSubPresence.PresenceEvent.Leave)
				{
					TrainUser trainUser = new TrainUser
					{
						Name = playerPresence.Presence.GetPlayerName(saveManager.GetPreferencesManager().StreamerModeEnabled),
						ShowMultiplayerHighlight = AppManager.PlatformServices.ShouldHighlightPlayerInMultiplayer(playerPresence.Presence.PlayerId)
					};
					MoveUser(trainUser, playerPresence.MapSectionPosition);
				}
			}
			// Walks backwards by index because RemoveUser edits the dictionary, and a foreach over
			// it would throw. Staleness is per train, so a shared train survives if any of its
			// users is still seen.
			for (int i = trainsByUser.Count - 1; i >= 0; i--)
			{
				KeyValuePair<string, MapPresenceTrain> entry = trainsByUser.ElementAt(i);
				if (entry.Value.Stale)
				{
					RemoveUser(entry.Key);
				}
			}
		}
	}

	public void Initialize(PubSubManager pubsubManager, SaveManager saveManager)
	{
		this.pubsubManager = pubsubManager;
		this.saveManager = saveManager;
	}

	private void MoveUser(TrainUser trainUser, MapPath.SectionPos targetPos)
	{
		if (trainsByUser.TryGetValue(trainUser.Name, out var currentTrain))
		{
			if (!targetPos.Equals(currentTrain.sectionPos))
			{
				// Example: A and B share the battle train at section 3 and A moves. A gets a fresh
				// train at section 3, B's train stays registered, and on arrival A joins any
				// battle train there.
				MapPresenceTrain trainToMove = SplitBattleTrainIfNeeded(currentTrain, trainUser);
				trainToMove.MoveToPosition(targetPos, delegate
				{
					MergeBattleTrainIfNeeded(trainToMove, trainUser);
				});
			}
			// Clears the flag on the train the user was found on, even when a split gave the user
			// a new train.
			currentTrain.Stale = false;
		}
		else
		{
			MapPresenceTrain battleTrain;
			MapPresenceTrain mapPresenceTrain;
			// A newcomer at a battle position joins that section's existing train instead of
			// appearing separately.
			if (targetPos.atBattle && battleTrains.TryGetValue(targetPos.section, out battleTrain))
			{
				mapPresenceTrain = battleTrain;
			}
			else
			{
				mapPresenceTrain = trainPool.Retrieve();
				mapPresenceTrain.Stale = false;
				mapPresenceTrain.SetMapPath(mapPath);
				mapPresenceTrain.AppearAt(targetPos);
			}
			AddUserToTrain(trainUser, mapPresenceTrain);
		}
	}

	private MapPresenceTrain SplitBattleTrainIfNeeded(MapPresenceTrain prevTrain, TrainUser trainUser)
	{
		if (prevTrain.HasUsersBesides(trainUser))
		{
			MapPresenceTrain mapPresenceTrain = trainPool.Retrieve();
			mapPresenceTrain.Stale = false;
			mapPresenceTrain.SetMapPath(mapPath);
			mapPresenceTrain.AppearAt(prevTrain.sectionPos);
			AddUserToTrain(trainUser, mapPresenceTrain);
			return mapPresenceTrain;
		}
		// A lone user takes the whole train along, so the train must leave the battle registry
		// first.
		RemoveFromBattleTrains(prevTrain);
		return prevTrain;
	}

	private void MergeBattleTrainIfNeeded(MapPresenceTrain train, TrainUser trainUser)
	{
		if (train.sectionPos.atBattle)
		{
			if (battleTrains.TryGetValue(train.sectionPos.section, out var battleTrain))
			{
				// Moving the user empties the travelling train, which then fades out and is
				// released.
				AddUserToTrain(trainUser, battleTrain);
			}
			else
			{
				battleTrains.Add(train.sectionPos.section, train);
			}
		}
	}

	private void AddUserToTrain(TrainUser trainUser, MapPresenceTrain train)
	{
		// Runs first so Add cannot throw on a duplicate name, and so the user leaves their old
		// train.
		RemoveUser(trainUser.Name);
		train.AddUser(trainUser);
		trainsByUser.Add(trainUser.Name, train);
	}

	private void RemoveUser(string name)
	{
		if (trainsByUser.TryGetValue(name, out var train))
		{
			trainsByUser.Remove(name);
			// Unregisters the train once no name maps to it, so no newcomer joins a train that is
			// fading out.
			if (!trainsByUser.ContainsValue(train))
			{
				RemoveFromBattleTrains(train);
			}
			train.RemoveUser(name, ReleaseTrain);
		}
	}

	private void ReleaseTrain(MapPresenceTrain train)
	{
		// Drops any names still mapped to the train, as when OnDestroy releases trains in use,
		// before pooling it.
		foreach (KeyValuePair<string, MapPresenceTrain> entry in trainsByUser.Where((KeyValuePair<string, MapPresenceTrain> kvp) => kvp.Value == train).ToList())
		{
			trainsByUser.Remove(entry.Key);
		}
		RemoveFromBattleTrains(train);
		train.KillTweens();
		trainPool.Release(train);
	}

	private void RemoveFromBattleTrains(MapPresenceTrain train)
	{
		foreach (KeyValuePair<int, MapPresenceTrain> entry in battleTrains.Where((KeyValuePair<int, MapPresenceTrain> kvp) => kvp.Value == train).ToList())
		{
			battleTrains.Remove(entry.Key);
		}
	}

	/// <summary>
	/// Returns null for an unknown name.
	/// </summary>
	public MapPresenceTrain GetUserTrain(string playerName)
	{
		foreach (KeyValuePair<string, MapPresenceTrain> entry in trainsByUser)
		{
			if (entry.Key == playerName)
			{
				return entry.Value;
			}
		}
		return null;
	}
}
