/*
 * Builds a rich presence snapshot from the save and screen managers and pushes it to every
 * registered receiver. The component registers with the dependency injector as both provider and
 * client. The first provider notification builds the state lookup, and each save, sequence or
 * manual update signal re-runs UpdatePresence. That method compares the save's game sequence with
 * the last one seen to choose between the no-run state and the state mapped from the run type.
 * SetVisualContent then rewrites the single shared RichPresenceData object that all receivers are
 * given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LansaLix;
using LansaLix.Audio;
using UnityEngine;

public sealed class RichPresenceManager : MonoBehaviour, IClient, IProvider
{
	/// <summary>
	/// Each entry configures one presence state. Initialize adds them to a dictionary, so two
	/// entries for the same state make Add throw. Every state passed to SetVisualContent needs an
	/// entry, or the lookup indexer throws.
	/// </summary>
	[SerializeField] private List<StateData> _stateData = new List<StateData>();
	/// <summary>
	/// Key of a format string whose localized text takes the state description as {0} and the
	/// details description as {1}.
	/// </summary>
	[SerializeField, LocalizedTextKey]
	private string oneLineDescriptionKey;

	private List<IRichPresenceReceiver> richPresenceReceivers = new();
	private Dictionary<RichPresenceState, StateData> stateDataLookup;
	private RichPresenceData richPresenceData = new();

	/// <summary>
	/// Holds the enum's default value until UpdatePresence or SetMainMenuState sets it. It is
	/// compared with the save's current sequence to detect a run starting or ending.
	/// </summary>
	private SaveData.GameSequence lastSequence;

	/// <summary>
	/// Several run types share one presence state. GetRunType must return a key of this table, or
	/// the indexer throws.
	/// </summary>
	private static readonly Dictionary<RunType, RichPresenceState> RunTypeToState = new()
	{
		{ RunType.Class, RichPresenceState.NormalRun },
		{ RunType.Custom, RichPresenceState.NormalRun },
		{ RunType.Share, RichPresenceState.CustomChallenge },
		{ RunType.Daily, RichPresenceState.DailyChallenge },
		{ RunType.Matchmaker, RichPresenceState.HellRoyale },
	};

	#region MonoBehaviour

	private void Start()
	{
		AppManager.LogManagerStartBegin(GetType());
		DepInjector.AddProvider(this);
		DepInjector.AddClient(this);
		AppManager.LogManagerStartEnd(GetType());
	}

	private void OnDestroy()
	{
		DepInjector.RemoveProvider(this);
		DepInjector.RemoveClient(this);
	}

	#endregion

	#region Initialization

	private void Initialize()
	{
		stateDataLookup = new Dictionary<RichPresenceState, StateData>(_stateData.Count);
		foreach (StateData stateData in _stateData)
		{
			stateDataLookup.Add(stateData.State, stateData);
		}

		// Must follow the loop, since SetVisualContent indexes stateDataLookup.
		SetVisualContent(RichPresenceState.NoRun);
		SetNewStartTimestamp();
	}

	#endregion

	#region IClient

	bool initialized = false;
	private SaveManager saveManager;
	private ScreenManager screenManager;

	public void NewProviderAvailable(IProvider newProvider)
	{
		// The first provider notification, from any provider, builds the lookup, so no
		// UpdatePresence call below reaches SetVisualContent before the lookup exists.
		if (!initialized)
		{
			initialized = true;
			Initialize();
		}

		if (DepInjector.MapProvider(newProvider, ref saveManager))
		{
			// All three signals re-run the same update, so a save change, a sequence change or a
			// manual request refresh the presence in the same way.
			saveManager.saveGameChangedSignal.AddListener(UpdatePresence);
			saveManager.gameSequenceChangedSignal.AddListener(UpdatePresence);
			saveManager.manualRichPresenceUpdateSignal.AddListener(UpdatePresence);
			UpdatePresence();
		}
		if (DepInjector.MapProvider(newProvider, ref screenManager))
		{
			UpdatePresence();
		}

		// A new receiver is sent the current data at once. The Contains check keeps a receiver
		// from being added and notified twice.
		if (newProvider is IRichPresenceReceiver receiver && !richPresenceReceivers.Contains(receiver))
		{
			richPresenceReceivers.Add(receiver);
			UpdatePresence();
		}
	}

	public void ProviderRemoved(IProvider removeProvider)
	{
		DepInjector.UnmapProvider(removeProvider, ref saveManager);

		if (removeProvider is IRichPresenceReceiver receiver)
		{
			richPresenceReceivers.Remove(receiver);
		}
	}

	public void NewProviderFullyInstalled(IProvider newProvider)
	{
		return;
	}

	#endregion

	public void SetMainMenuState()
	{
		SetNewStartTimestamp();
		SetVisualContent(RichPresenceState.NoRun);
		// Resetting to Initial makes the next sequence change count as a run start, with a fresh
		// timestamp and the run type's state.
		lastSequence = SaveData.GameSequence.Initial;
		NotifyReceivers();
	}

	#region Discord Functions

	private void UpdatePresence()
	{
		// Until both managers are mapped, receivers are shown the no-run state.
		if (saveManager == null || screenManager == null)
		{
			SetVisualContent(RichPresenceState.NoRun);
			NotifyReceivers();
			return;
		}

		if (!screenManager.IsGameplayScreenActive())
		{
			SetVisualContent(RichPresenceState.NoRun);
			NotifyReceivers();
			return;
		}

		// Update RichPresence States
		// Always call update because something could have changed state (like saveId) instead of a full new pip
		SaveData.GameSequence newGameSequence = saveManager.GetGameSequence();
		// Only a sequence change rewrites the visuals. Leaving Initial starts a run with a new
		// timestamp; returning to Initial ends it with a new timestamp and the no-run state. Any
		// other change keeps the timestamp but refreshes the class and level. Receivers are
		// notified in every case.
		if (newGameSequence != lastSequence)
		{
			if (lastSequence == SaveData.GameSequence.Initial)
			{
				SetNewStartTimestamp();
				SetVisualContent(RunTypeToState[saveManager.GetRunType()]);
			}
			else if (newGameSequence == SaveData.GameSequence.Initial)
			{
				SetNewStartTimestamp();
				SetVisualContent(RichPresenceState.NoRun);
			}
			else
			{
				SetVisualContent(RunTypeToState[saveManager.GetRunType()]);
			}

			lastSequence = newGameSequence;
		}

		NotifyReceivers();
	}

	private void NotifyReceivers()
	{
		// Every receiver gets the same RichPresenceData instance, which later SetVisualContent
		// calls keep rewriting in place.
		richPresenceReceivers?.ForEach(rpr => rpr.UpdatePresence(richPresenceData));
	}

	private void SetVisualContent(RichPresenceState state)
	{
		// The class identifier is refreshed only for in-run states; otherwise the last value
		// stays. For example, a class object named "MageClass" gives "mage".
		if (saveManager != null && state != RichPresenceState.NoRun && state != RichPresenceState.Unknown)
		{
			var mainClass = saveManager.GetMainClass();
			if (mainClass != null)
			{
				richPresenceData.mainClassIdentifier = mainClass.name.ToLowerInvariant().Replace("class", string.Empty);
			}
		}

		// The distance is capped at 8, or is -1 without a save manager. A distance of 3 passes 4
		// and the localized "MapRegion_Name4" to the details format. A state with
		// UseLevelLocationGraphic off stores -1 as currentLevel instead.
		var currentLevel = Mathf.Min(saveManager?.GetCurrentDistance() ?? -1, 8);

		// Guarantees a timestamp on the first call, even when no run has started.
		if (richPresenceData.startTimestamp == 0)
		{
			SetNewStartTimestamp();
		}

		richPresenceData.state = state;
		richPresenceData.currentLevel = stateDataLookup[state].UseLevelLocationGraphic ? currentLevel : -1;
		richPresenceData.stateDescription = stateDataLookup[state].StateDescription;
		richPresenceData.detailsDescription = string.Format(stateDataLookup[state].DetailsDescription, currentLevel + 1, $"MapRegion_Name{currentLevel + 1}".Localize());

		richPresenceData.oneLineDescription = string.Format(oneLineDescriptionKey.Localize(), richPresenceData.stateDescription, richPresenceData.detailsDescription);
	}

	private void SetNewStartTimestamp()
	{
		// Whole seconds since the Unix epoch, in UTC.
		richPresenceData.startTimestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
	}

	#endregion

	#region CustomDatatypes

	public enum RichPresenceState
	{
		NoRun,
		NormalRun,
		CustomChallenge,
		DailyChallenge,
		HellRoyale,

		/// <summary>
		/// Kept apart from the run states; SetVisualContent treats it like NoRun when deciding
		/// whether to read the main class.
		/// </summary>
		Unknown = 999,
	}

	[System.Serializable]
	public sealed class StateData
	{
		[SerializeField] private RichPresenceState state;
		[SerializeField, LocalizedTextKey]
		private string stateDescriptionKey;
		[SerializeField, LocalizedTextKey]
		private string detailsDescriptionKey;
		[SerializeField] private bool useLevelLocationGraphic = true;

		public RichPresenceState State => state;
		/// <summary>
		/// Localized on each read, so the text follows the current language.
		/// </summary>
		public string StateDescription => stateDescriptionKey.Localize();
		public string DetailsDescription => detailsDescriptionKey.Localize();
		public bool UseLevelLocationGraphic => useLevelLocationGraphic;
	}

	public sealed class RichPresenceData
	{
		public RichPresenceState state;
		public string stateDescription;
		public string detailsDescription;
		public string oneLineDescription;
		public string mainClassIdentifier;
		/// <summary>
		/// Stays -1 unless a state using the level graphic sets it.
		/// </summary>
		public int currentLevel = -1;
		public long startTimestamp;
		public override string ToString()
		{
			// JsonUtility serializes the public fields, giving a readable dump of the snapshot.
			return JsonUtility.ToJson(this);
		}
	}
	#endregion
}
