/*
 * Builds and drives one section of the run map at a single distance: it lays out the left, right,
 * shared and pact reward nodes from the run state, routes pointer and navigation input to them,
 * and reports branch choices and node visits through its signals. Initialize must run before most
 * other members, because it supplies the save, screen and battle-mode managers that SetUpNodes,
 * RefreshNodes and the input handlers read. SetUpNodes fills mapNodesByBranch, and the refresh,
 * hover, freeze and analytics paths all read that dictionary. A section can act both as the active
 * section, through ApplyInputAsActiveSection, and as the next section, through
 * ApplyInputAsNextSection, whose previous battle node leads into a battle.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using PathCreation;
using LansaLix;
using LansaLix.Analytics;
using LansaLix.Logging;


public sealed class MapSection : MonoBehaviour, INavigationLayer
{
	/// <summary>
	/// Cached in Awake from the RectTransform's rect.
	/// </summary>
	public float Height { get; private set; }
	public float ScrollPosition { get; set; }
	public MapBattleNodeUI NextBattleNode { get; set; }

	/// <summary>
	/// Dispatched from ChooseBranch with LeftBranch or RightBranch. NoBranch is never sent.
	/// </summary>
	public Signal<MapScreen.BranchSelection> BranchChosenSignal { get; } = new Signal<MapScreen.BranchSelection>();
	public MapBattleNodeUI PreviousBattleNode { get { return previousBattleNode; } }
	public Signal NodeVisitedSignal { get; } = new Signal();
	public IGameUIComponent PreviouslySelectedUI { get; set; }

	[SerializeField]
	private CanvasGroup snowOverlay;
	[SerializeField]
	private CanvasGroup snowVfxOverlay;
	[SerializeField]
	private RunResultsMarker runResultsMarker;
	[SerializeField]
	private TrackHighlightFX trackHighlight;
	[SerializeField]
	private List<PathCreator> trainPaths;
	[SerializeField]
	private List<PageTurnZone> branchChoiceZones;
	[SerializeField]
	private BranchChoiceUI branchChoiceUI;
	[SerializeField]
	private Transform additionalObstaclesRoot;
    [SerializeField]
    private MapBattleNodeUI previousBattleNode;
    [SerializeField]
    private List<MapNodeUI> leftMapNodes;
    [SerializeField]
    private List<MapNodeUI> rightMapNodes;
    [SerializeField]
    private List<MapNodeUI> sharedMapNodes;
    [SerializeField]
    private List<MapNodeUI> pactMapNodes;
    [SerializeField]
    private List<GameObject> particleSystemObjectsToWakeOnUnfreeze;
    [SerializeField]
    private TooltipProviderComponent sectionLabelTooltipProvider;

    /// <summary>
    /// Analytics always writes this many reward keys per branch, padding with null when a branch
    /// holds fewer nodes.
    /// </summary>
    private const int MaxRewardsPerBranch = 4;
    private delegate void MapButtonClickCallback(int index);

    /// <summary>
    /// Groups the node UIs that SetUpNodes filled. Shared and pact nodes both go under NoBranch, so
    /// that key holds both groups in one list.
    /// </summary>
    private Dictionary<MapScreen.BranchSelection, List<MapNodeUI>> mapNodesByBranch = new Dictionary<MapScreen.BranchSelection, List<MapNodeUI>>();

	private Camera mapCamera;
	private SaveManager saveManager;
	private ScreenManager screenManager;
	private BattleModeManager battleModeManager;
	private System.Action triggerBattleCallback;
	private int mapDistance;
	private MapObstacleSorter obstacleSorter;
	/// <summary>
	/// Node picked while choosing a path in LeavingBattle. It is kept until TryTriggerPendingNode
	/// runs it, and SetUpNodes clears it.
	/// </summary>
	private MapNodeUI pendingTriggeredNode;
    /// <summary>
    /// Stored by RefreshPreviousBattleNode. It decides whether submitting the previous battle node
    /// first shows a warning dialog.
    /// </summary>
    private bool hasVisitedAllNodesInPreviousSection;
    private bool isFocusedSection;

    /// <summary>
    /// NoBranch means no highlight. The refresh, track-highlight and path-selection logic branch on
    /// this value.
    /// </summary>
    private MapScreen.BranchSelection highlightedBranch = MapScreen.BranchSelection.NoBranch;
	/// <summary>
	/// Starts as true, so ToggleBranchChoiceUI(false) does real work the first time it is called.
	/// </summary>
	private bool branchChoiceEnabled = true;

	private void Awake()
	{
		// The height is read once, so later layout changes to the rect do not update Height.
		Height = GetComponent<RectTransform>().rect.height;
		runResultsMarker.Clear();
		obstacleSorter = GetComponentInChildren<MapObstacleSorter>();
		if (obstacleSorter)
		{
			List<Transform> obstaclesWithNoOverride = new List<Transform>();
			// Obstacle children whose MapNodeUI names a placement override are moved under that
			// override. Only the rest are handed to the sorter for ordering.
			foreach (Transform potentialObstacle in additionalObstaclesRoot) {
				Transform placementOverride = potentialObstacle.GetComponent<MapNodeUI>().OrNull()?.OverridePlacement.OrNull();
				if (placementOverride != null) {
					potentialObstacle.SetParent(placementOverride);
				} else {
					obstaclesWithNoOverride.Add(potentialObstacle);
				}
			}
			obstacleSorter.Initialize(obstaclesWithNoOverride);
		}
		foreach (PageTurnZone zone in branchChoiceZones)
		{
			// Page-turn zones report a direction, and HandleBranchChoice maps it to a branch.
			zone.pageTurnSignal.AddListener(HandleBranchChoice);
		}
	}

	private void OnDestroy()
	{
		// Kills the fade tweens without completing them, so the unfreeze callback in
		// AnimateUnfreezeSection does not fire after destruction.
		snowOverlay.DOKill(false);
		snowVfxOverlay.OrNull()?.DOKill(false);
		foreach (PageTurnZone zone in branchChoiceZones)
		{
			zone.pageTurnSignal.RemoveListener(HandleBranchChoice);
		}
	}

	public void Initialize(int mapDistance, Camera camera, SaveManager saveManager, ScreenManager screenManager, BattleModeManager battleModeManager, System.Action triggerBattleCallback)
	{
		this.mapDistance = mapDistance;
		this.mapCamera = camera;
		this.saveManager = saveManager;
		this.screenManager = screenManager;
		this.battleModeManager = battleModeManager;
		this.triggerBattleCallback = triggerBattleCallback;

		// Nodes are built only when the run reaches past this section's distance. For example,
		// with run length 5, sections at distance 0 to 4 get nodes.
		if (saveManager.GetRunLength() > mapDistance)
		{
			SetUpNodes();
		}
		// A section at or behind the current distance is already thawed, so its particle objects
		// are switched on right away.
		if (mapDistance <= saveManager.GetCurrentDistance())
        {
			WakeUpAllUnfrozenVisuals();
		}
		if (branchChoiceUI)
		{
			// These listeners are added here, not in Awake, so a section that is never initialized
			// does not react to the branch UI.
			branchChoiceUI.BranchHighlightedSignal.AddListener(HighlightBranch);
			branchChoiceUI.BranchChosenSignal.AddListener(ChooseBranch);
		}
	}

	public void OnInputModeChanged(InputDeviceType newDeviceID, InputDeviceType previousDeviceID)
	{
		if (branchChoiceEnabled)
		{
			RefreshBranchChoiceUI();
		}
	}

	public void ToggleBranchChoiceUI(bool enable)
	{
		if (branchChoiceEnabled != enable)
		{
			branchChoiceEnabled = enable;
			// The refresh runs before the highlight is cleared, so the UI is hidden before
			// HighlightBranch triggers a node refresh.
			RefreshBranchChoiceUI();

			if (!enable)
			{
				HighlightBranch(MapScreen.BranchSelection.NoBranch);
			}
		}
	}

	private void RefreshBranchChoiceUI()
	{
		// The branch UI is used only with navigation input such as a gamepad. With pointer input,
		// the page-turn zones handle the choice instead.
		bool usingBranchChoiceUI = branchChoiceEnabled &&
			branchChoiceUI &&
			InputManager.Inst.currentInputModeUsesNavigation;
		if (usingBranchChoiceUI)
		{
			branchChoiceUI.Show(highlightedBranch, screenManager.GetScreenNavigatable(ScreenName.Map));
		}
		else
		{
			branchChoiceUI.OrNull()?.Hide();
		}
        foreach (PageTurnZone zone in branchChoiceZones)
		{
			// The zones and the branch UI never both take input. The zones are enabled only when
			// choosing is allowed and the UI is not in use.
			zone.SetEnabled(branchChoiceEnabled && !usingBranchChoiceUI);
		}
	}

	public void SetFocused(bool focused)
    {
        isFocusedSection = focused;
        RefreshTrackHighlight();
        // The label tooltip only responds while this section is focused.
        sectionLabelTooltipProvider.enabled = focused;
    }

	public void SetScenario(ScenarioData scenario, bool complete = false)
	{
		previousBattleNode.SetScenario(scenario, complete);
	}

	public void SetRunResults(ChallengeResultsData.BattleEndNames battleEndNames, int battleParticipantCount)
	{
        var names = battleEndNames?.GetNames();
        // Participants beyond the named ones count as unnamed, and the count never drops below
        // zero. For example, 3 participants with 2 names gives 1.
        int unnamedParticipants = names != null ? Mathf.Max(battleParticipantCount - names.Length, 0) : 0;

        var namesToAdd = new List<string>();
        if (AppManager.PlatformServices.SupportsFeature(PlatformFeature.RequireMultiplayerPlatformIndicator))
        {
            // On platforms that require the multiplayer indicator, every participant is shown
            // unnamed and no names are added.
            unnamedParticipants = battleParticipantCount;
        }
        else if (battleEndNames != null && battleEndNames.GetNames().Length > 0)
        {
            namesToAdd.AddRange(battleEndNames.GetNames());
        }
        if (saveManager.GetPreferencesManager().StreamerModeEnabled)
        {
            string anonymousName = "CharacterData_nameKey-9b70e1682adc70f9-820a10d9be65c1642a386039657dc7f6-v2".Localize();
            // Streamer mode keeps the name count but swaps each name for the same localized
            // placeholder, so 2 names become 2 placeholders.
            int originalNameCount = namesToAdd.Count;
            namesToAdd.Clear();
            for (int i = 0; i < originalNameCount; i++)
            {
                namesToAdd.Add(anonymousName);
            }
        }
        runResultsMarker.SetNames(namesToAdd, unnamedParticipants);
    }

	public void SetFrozen(bool frozen)
	{
		if (snowOverlay)
		{
			// Sets the freeze state instantly. The nodes also switch with a zero duration, unlike
			// AnimateUnfreezeSection.
			snowOverlay.alpha = frozen ? 1 : 0;
        }
        if (snowVfxOverlay)
        {
            snowVfxOverlay.alpha = frozen ? 1 : 0;
        }
        foreach (var branch in mapNodesByBranch.Values)
        {
            foreach (var mapNode in branch)
            {
                mapNode.SetFrozen(frozen, 0);
            }
        }
	}

	public void AnimateUnfreezeSection(Action callback = null)
	{
		if (snowOverlay)
		{
			// Alpha is reset to 1 first, so the fade always runs fully from frozen, even if the
			// overlay was already clear.
			snowOverlay.alpha = 1;
			float fadeTime = saveManager.GetBalanceData().GetAnimationTimingData().mapSectionIceFadeDuration;
			SoundManager.PlaySfxSignal.Dispatch("UI_WorldThaw");
			// The callback is tied to the snow overlay's fade, so it is scheduled only when
			// snowOverlay is assigned.
			snowOverlay.DOFade(0, fadeTime).OnComplete(() => callback?.Invoke());
			WakeUpAllUnfrozenVisuals();
			foreach (var branch in mapNodesByBranch.Values)
			{
				foreach (var mapNode in branch)
				{
					// The nodes thaw over the same duration as the overlay so both finish
					// together.
					mapNode.SetFrozen(false, fadeTime);
				}
			}
		}
        if (snowVfxOverlay)
        {
            snowVfxOverlay.alpha = 1;
            float fadeTimeVfx = saveManager.GetBalanceData().GetAnimationTimingData().mapSectionIceFadeDuration;
            snowVfxOverlay.DOFade(0, fadeTimeVfx);
        }
	}

	public void AddTrain(MapTrain train)
	{
		obstacleSorter?.AddTrain(train.transform);
	}

	public void RemoveTrain(MapTrain train)
	{
		obstacleSorter?.RemoveTrain(train.transform);
	}

	private void SetUpNodes()
	{
		// Each call rebuilds the layout from the save data.
		var runState = saveManager.GetRunState();
		pendingTriggeredNode = null;

		mapNodesByBranch.Clear();
		var leftBranchNodes = GetMapNodeDataForBranch(mapDistance, MapScreen.BranchSelection.LeftBranch, saveManager);
		var rightBranchNodes = GetMapNodeDataForBranch(mapDistance, MapScreen.BranchSelection.RightBranch, saveManager);
		// The order matters. Shared nodes are pulled out of both branch lists first. Pact nodes
		// are then pulled from what remains, including the shared list, so no data appears in two
		// groups.
		var sharedNodes = ExtractSharedMapNodeData(leftBranchNodes, rightBranchNodes, sharedMapNodes.Count);
		var pactNodes = ExtractPactMapNodeData(pactMapNodes.Count, leftBranchNodes, rightBranchNodes, sharedNodes);
		SetUpNodesOnBranch(leftMapNodes, leftBranchNodes, MapScreen.BranchSelection.LeftBranch);
		SetUpNodesOnBranch(rightMapNodes, rightBranchNodes, MapScreen.BranchSelection.RightBranch);
		SetUpNodesOnBranch(sharedMapNodes, sharedNodes, MapScreen.BranchSelection.NoBranch);
		SetUpNodesOnBranch(pactMapNodes, pactNodes, MapScreen.BranchSelection.NoBranch);
	}

	/// <summary>
	/// Pairs node data with its run-state location, so a node UI can be tied back to the saved
	/// reward it shows.
	/// </summary>
	public struct NodeDataAtLocation
	{
		public MapNodeData data;
		public RewardState.Location location;
	}

    /// <summary>
    /// Creates a list containing map node data for the given branch selection.
    /// </summary>
    /// <param name="branchSelection">The branch selection to creat map node data for.</param>
    public static List<NodeDataAtLocation> GetMapNodeDataForBranch(int mapDistance, MapScreen.BranchSelection branchSelection, SaveManager saveManager)
    {
        // Returns an empty list when the branch index is not below the branch count at this
        // distance. For example, RightBranch in a one-branch section gets no nodes.
        var runState = saveManager.GetRunState();
        var result = new List<NodeDataAtLocation>();
        var branch = (int)branchSelection;
        if (branch < runState.GetNumBranchesAtDistance(mapDistance))
        {
            AddNodeDatasWithLocation(result, runState.MerchantsAtDistance(mapDistance, branch), mapDistance, branch);
            AddNodeDatasWithLocation(result, runState.EventsAtDistance(mapDistance, branch), mapDistance, branch);

            // Inject save manager now, so that we don't have to later:
            var rewardsAtDistance = runState.RewardsAtDistance(mapDistance, branch);
            foreach (var rewardNode in rewardsAtDistance)
            {
                rewardNode.SetSaveManager(saveManager);
            }
            AddNodeDatasWithLocation(result, rewardsAtDistance, mapDistance, branch);
        }
        return result;
    }

    private static void AddNodeDatasWithLocation<T>(List<NodeDataAtLocation> intoList, List<T> mapNodeDatas, int distance, int branch) where T : MapNodeData
    {
        // The location index restarts at 0 for each call, so merchants, events and rewards each
        // count from 0 within the same distance and branch.
        for (int i = 0; i < mapNodeDatas.Count; i++)
        {
            intoList.Add(new NodeDataAtLocation { data = mapNodeDatas[i], location = new RewardState.Location(distance, branch, i) });
        }
    }

    /// <summary>
    /// Extracts the first numSharedNodes map nodes that appear in both given lists.
    /// This also removes entries from leftNodeData and rightNodeData to keep track of which got added to the shared nodes.
    /// </summary>
    /// <param name="leftNodeData">The map node dat that should be displayed on the left branch.</param>
    /// <param name="rightNodeData">The map node dat that should be displayed on the right branch.</param>
    /// <param name="numSharedNodes">The number of shared nodes to generate.</param>
    public static List<NodeDataAtLocation> ExtractSharedMapNodeData(List<NodeDataAtLocation> leftNodeData, List<NodeDataAtLocation> rightNodeData, int numSharedNodes)
    {
        // Both loops run from the end, so RemoveAt never shifts an entry that has not yet been
        // visited. The kept entry is the left one, so its location points at the left branch.
        // Example: with left [A,B,C], right [C,D,B] and one shared node, C is found first, giving
        // shared [C], left [A,B] and right [D,B].
        List<NodeDataAtLocation> foundSharedNodes = new List<NodeDataAtLocation>(numSharedNodes);
        int numFound = 0;

        for (int leftIndex = leftNodeData.Count - 1; leftIndex >= 0 && numFound < numSharedNodes; leftIndex--)
        {
            var leftData = leftNodeData[leftIndex];
            for (int rightIndex = rightNodeData.Count - 1; rightIndex >= 0; rightIndex--)
            {
                var rightData = rightNodeData[rightIndex];
                if (leftData.data == rightData.data)
                {
                    foundSharedNodes.Add(leftData);
                    leftNodeData.RemoveAt(leftIndex);
                    rightNodeData.RemoveAt(rightIndex);
                    numFound++;
                    if (numFound >= numSharedNodes)
                    {
                        return foundSharedNodes;
                    }
                }
            }
        }
        return foundSharedNodes;
    }

    public static List<NodeDataAtLocation> ExtractPactMapNodeData(int numPactNodes, params List<NodeDataAtLocation>[] listOfNodes)
    {
        // Every node needing this DLC is removed from each given list, even once the result is
        // full. Only the first numPactNodes found are kept, in reverse order within each list.
        List<NodeDataAtLocation> foundPactNodes = new List<NodeDataAtLocation>(numPactNodes);

        foreach (var branch in listOfNodes)
        {
            for (int nodeIndex = branch.Count - 1; nodeIndex >= 0; nodeIndex--)
            {
                var nodeData = branch[nodeIndex];
                if (nodeData.data.GetRequiredDlc() == LansaLix.DLC.Hellforged)
                {
                    branch.RemoveAt(nodeIndex);
                    if (foundPactNodes.Count < numPactNodes)
                    {
                        foundPactNodes.Add(nodeData);
                    }
                }
            }
        }
        return foundPactNodes;
    }

	public void RefreshNodes(int currentActiveDistance, bool spectatorMode = false)
	{
		// Special check for editor tests.
		if (saveManager == null)
			return;

		var gameSequence = saveManager.GetGameSequence();
		// Only the section at the current active distance accepts clicks, and spectators never do.
		var sectionIsActive = currentActiveDistance == mapDistance;
		var clickingEnabled = sectionIsActive && !spectatorMode;
		bool hasReachedNodes = clickingEnabled && IsBattleModeLevelTimerReady(mapDistance) &&
			(gameSequence == SaveData.GameSequence.DestinationReached ||
			 gameSequence == SaveData.GameSequence.LeavingBattle);

		// The branch choice UI stays on only while this section is clickable and the sequence is
		// LeavingBattle, which is when a path is being chosen.
		if (!clickingEnabled || gameSequence != SaveData.GameSequence.LeavingBattle)
		{
			ToggleBranchChoiceUI(enable: false);
		}

		var currentBranch = (MapScreen.BranchSelection)saveManager.GetCurrentBranch();
		foreach (var branch in mapNodesByBranch.Keys)
		{
			// Example of the state chosen: in LeavingBattle with LeftBranch highlighted, the left
			// nodes become Highlighted, the right nodes Unhighlighted and the NoBranch nodes
			// Shared. After DestinationReached, the branch the save records becomes Chosen and the
			// other becomes Unchosen.
			var branchState = MapNodeUI.BranchState.NONE;
			if (clickingEnabled)
			{
				if (branch == MapScreen.BranchSelection.NoBranch)
				{
					branchState = MapNodeUI.BranchState.Shared;
				}
				else if (gameSequence == SaveData.GameSequence.DestinationReached)
				{
					branchState = currentBranch == branch ? MapNodeUI.BranchState.Chosen : MapNodeUI.BranchState.Unchosen;
				}
				else if (highlightedBranch != MapScreen.BranchSelection.NoBranch)
				{
					branchState = highlightedBranch == branch ? MapNodeUI.BranchState.Highlighted : MapNodeUI.BranchState.Unhighlighted;
				}
				else
				{
					branchState = MapNodeUI.BranchState.Available;
				}
			}
			var nodeStateData = new MapNodeUI.RefreshStateData() {
				saveManager = saveManager,
				inActiveSection = hasReachedNodes,
				inFocusedSection = isFocusedSection,
				branchState = branchState,
				showingBranchChoiceUI = branchChoiceUI && branchChoiceUI.Active,
			};
			// Every node on a branch gets the same state data, so shared and pact nodes under
			// NoBranch refresh together.
			foreach (var mapNode in mapNodesByBranch[branch])
			{
				mapNode.RefreshState(nodeStateData);
			}
		}
		RefreshTrackHighlight();
	}

	private void RefreshTrackHighlight()
	{
		// The track is highlighted only while leaving a battle from this section's distance, and
		// only for the highlighted branch if a path exists at that index.
		bool highlightTrackEnabled =
			saveManager.GetGameSequence() == SaveData.GameSequence.LeavingBattle &&
			saveManager.GetCurrentDistance() == mapDistance;
		int branchIndex = (int)highlightedBranch;
        if (highlightTrackEnabled && isFocusedSection && trainPaths.HasIndex(branchIndex))
        {
            trackHighlight.HighlightPath(trainPaths[branchIndex]);
        } else
        {
            trackHighlight.UnhighlightPath();
        }
	}

    public void RefreshPreviousBattleNode(int currentActiveDistance, bool hasVisitedAllNodesInPreviousSection, bool spectatorMode)
    {
        this.hasVisitedAllNodesInPreviousSection = hasVisitedAllNodesInPreviousSection;
		// The previous battle node sits at the start of this section but is reached from the
		// section before it. It becomes enterable only after DestinationReached at mapDistance -
		// 1, and only when every node there was visited.
		bool hasReachedNode = currentActiveDistance == mapDistance - 1 &&
			IsBattleModeLevelTimerReady(mapDistance - 1) &&
			saveManager.GetGameSequence() == SaveData.GameSequence.DestinationReached &&
			!spectatorMode;
        bool previousSectionWasReached = currentActiveDistance < mapDistance;
        previousBattleNode.SetState(hasReachedNode && hasVisitedAllNodesInPreviousSection, previousSectionWasReached);
    }

    public void DisableNodeInteraction()
    {
        foreach (var branch in mapNodesByBranch.Values)
        {
            foreach (var mapNode in branch)
            {
                mapNode.DisableInteractionWithoutChangingState();
            }
        }
	}

    public void DisablePreviousBattleNodeInteraction()
    {
        previousBattleNode.DisableInteractionWithoutChangingState();
    }

    public PathCreator GetTrainPath(int index) {
		// An out-of-range index is logged and clamped instead of thrown. For example, index 5 with
		// two paths returns path 1.
		if (!CoreUtil.INRANGE(index, 0, trainPaths.Count - 1)) {
			Log.Error(LogGroups.Gameplay, $"{this} has no train path defined for index {index}");
			index = Mathf.Clamp(index, 0, trainPaths.Count - 1);
		}
		return trainPaths[index];
	}

	public void AnalyticsTrackMapChoice(MapScreen.BranchSelection branch)
	{
		var analyticsProps = saveManager.CreateCommonAnalyticsProps();
		analyticsProps["MapChoiceChosen"] = new AnalyticsValueString(GetBranchNameFromIndex(branch));

        AddBranchMapChoices(MapScreen.BranchSelection.LeftBranch, analyticsProps);
        AddBranchMapChoices(MapScreen.BranchSelection.RightBranch, analyticsProps);

        Analytics.Track("MapChoice", analyticsProps);
	}

	private void AddBranchMapChoices(MapScreen.BranchSelection branch, AnalyticsProps props)
	{
		var rewardNames = new List<string>();
		// Reward names are read only when the dictionary holds more entries than the branch's
		// integer value. Otherwise the keys are written with null values.
		if (mapNodesByBranch.Count > (int)branch)
		{
			for (int i = 0; i < mapNodesByBranch[branch].Count; i++)
			{
				rewardNames.Add(mapNodesByBranch[branch][i].GetMapNodeDataName());
			}
		}
		// Names are sorted so the reward keys do not depend on where nodes sit on the map.
		rewardNames.Sort();
		for (int i = 0; i < MaxRewardsPerBranch; i++)
		{
			props.Add($"{GetBranchNameFromIndex(branch)}MapChoiceReward{i+1}", new AnalyticsValueString(rewardNames.Count > i ? rewardNames[i] : null));
		}
	}

	private string GetBranchNameFromIndex(MapScreen.BranchSelection branch)
	{
		switch (branch)
		{
			case MapScreen.BranchSelection.LeftBranch:
				return "Left";
			case MapScreen.BranchSelection.RightBranch:
				return "Right";
			default:
				return "None";
		}
	}

    private void SetUpNodesOnBranch(List<MapNodeUI> availableNodes, List<NodeDataAtLocation> datas, MapScreen.BranchSelection branch)
    {
        // TryGetValue reuses an existing list, so the shared and pact calls both add to the
        // NoBranch list instead of replacing it.
        if (!mapNodesByBranch.TryGetValue(branch, out var branchNodes))
        {
            branchNodes = new List<MapNodeUI>();
            mapNodesByBranch.Add(branch, branchNodes);
        }

        for (var nodeIndex = 0; nodeIndex < availableNodes.Count; nodeIndex++)
        {
            // Data is matched to slots in order. Extra data beyond the slot count is dropped, and
            // unused slots are cleared.
            if (nodeIndex < datas.Count)
            {
                availableNodes[nodeIndex].Set(datas[nodeIndex].data, datas[nodeIndex].location, mapCamera);
                branchNodes.Add(availableNodes[nodeIndex]);
            }
            else
            {
                availableNodes[nodeIndex].Clear();
            }
        }
    }

    private bool IsBattleModeLevelTimerReady(int activeDistance)
    {
        // Outside battle mode, the timer never gates anything.
        if (!saveManager.IsBattleMode())
        {
            return true;
        }
        int currentLevel = battleModeManager.BattleModeLevelIndex;
        // In battle mode, a distance is ready only when the level index is positive and one above
        // it. For example, distance 2 is ready at level index 3.
        return currentLevel > 0 && currentLevel == activeDistance + 1;
    }

    public bool HasTouchedAllNodesOnBranch()
    {
        bool inBattleMode = saveManager.IsBattleMode();
        bool fullHealth = saveManager.GetTowerHP() == saveManager.GetMaxTowerHP();

        // ignore inactive branches
        foreach (var branch in mapNodesByBranch)
        {
            // Only the current branch and the NoBranch group count. Nodes on the branch not taken
            // never block.
            if ((int)branch.Key == saveManager.GetCurrentBranch() || branch.Key == MapScreen.BranchSelection.NoBranch)
            {
                foreach (var node in branch.Value)
                {
                    var skippingCheckSettings = node.GetData().GetSkipCheckSettings();
                    // A node is skipped when its settings say always, when in battle mode, or when
                    // the tower has full health and the flag matches. Otherwise any node that is
                    // active and unvisited makes the result false.
                    if (skippingCheckSettings.HasFlag(MapNodeData.SkipCheckSettings.Always))
                    {
                        continue;
                    }
                    if (inBattleMode && skippingCheckSettings.HasFlag(MapNodeData.SkipCheckSettings.InBattleMode))
                    {
                        continue;
                    }
                    if (fullHealth && skippingCheckSettings.HasFlag(MapNodeData.SkipCheckSettings.IfFullHealth))
                    {
                        continue;
                    }

                    if (node.ActiveAndUnvisited)
                    {
                        return false;
                    }
                }
            }
        }

        return true;
    }

    public bool ApplyInputAsNextSection(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        // Only the previous battle node is handled here, and only after reaching the destination
        // of the section before this one.
        if (IsBattleModeLevelTimerReady(mapDistance - 1) && saveManager.GetGameSequence() == SaveData.GameSequence.DestinationReached && triggeredUI != null)
        {
            MapBattleNodeUI battleNode = triggeredUI.component.GetComponent<MapBattleNodeUI>();
            if (battleNode == previousBattleNode) {
                switch (triggeredMappingID) {
                    case InputManager.Controls.PointerEnter:
                        battleNode.SetHovered(true);
                        break;

                    case InputManager.Controls.PointerExit:
                        battleNode.SetHovered(false);
                        break;

                    case InputManager.Controls.Submit:
                        Log.Verbose(LogGroups.Gameflow, "Triggered Map Battle Node");

                        // If nodes in the previous section were left unvisited, a confirmation
                        // dialog is shown. Only its first button starts the battle.
                        if (!hasVisitedAllNodesInPreviousSection) {
                            var dialogData = new Dialog.Data()
                            {
                                content       = "MapSection_FTUE_WarningBattle".Localize(),
                                button1Text   = "DialogConfirmation_Button1".Localize(),
                                button2Text   = "DialogConfirmation_Button2".Localize(),
                                defaultIsButton1 = false,
                                callback1     = () => ActivateBattleNode(battleNode)
                            };
                            screenManager.ShowDialog(dialogData);
                        }
                        else {
                            ActivateBattleNode(battleNode);
                        }
                        // Submit is reported as handled even when the dialog is only shown.
                        return true;
                }
            }
        }
        return false;
    }

    private void ActivateBattleNode(MapBattleNodeUI battleNode) {
        battleNode.Activate();
        // The node is activated before the battle callback, so its state is set before control
        // moves to the battle.
        triggerBattleCallback?.Invoke();
    }

    public bool ApplyInputAsActiveSection(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID, bool allowPathSelection)
    {
        SaveData.GameSequence gameSequence = saveManager.GetGameSequence();

        // The branch choice UI gets first chance at the input. Node and page-turn zone handling
        // run only if it declines.
        if (isFocusedSection && branchChoiceUI != null)
        {
            if (branchChoiceUI.ApplyInput(triggeredUI, triggeredMappingID))
            {
                return true;
            }
        }

        if (IsBattleModeLevelTimerReady(mapDistance) && triggeredUI != null && isFocusedSection)
        {
            MapNodeUI mapNodeUI = triggeredUI.component.GetComponent<MapNodeUI>();
            if (mapNodeUI != null)
            {
                switch (triggeredMappingID)
                {
                    case InputManager.Controls.PointerEnter:
                        HoverNode(mapNodeUI);
                        break;

                    case InputManager.Controls.PointerExit:
                        HoverNode(null);
                        break;

                    case InputManager.Controls.Submit:
                        if (gameSequence == SaveData.GameSequence.DestinationReached)
                        {
                            // After DestinationReached, submitting a node triggers it right away.
                            // The node is marked visited only when TryTriggerNode succeeds.
                            if (mapNodeUI.TryTriggerNode(saveManager, screenManager, () => NodeVisitedSignal.Dispatch()))
                            {
                                mapNodeUI.SetVisited();
                                PreviouslySelectedUI = null;
                                return true;
                            }
                        }
                        else if (gameSequence == SaveData.GameSequence.LeavingBattle &&
                                 highlightedBranch != MapScreen.BranchSelection.NoBranch &&
                                 allowPathSelection)
                        {
                            // Selecting a node on the other branch moves the highlight to that
                            // branch first, so the branch chosen is the one the node belongs to.
                            if (!mapNodesByBranch[MapScreen.BranchSelection.NoBranch].Contains(mapNodeUI) &&
                                 mapNodeUI.GetBranch() != MapScreen.BranchSelection.NoBranch &&
                                 mapNodeUI.GetBranch() != highlightedBranch)
                            {
                                HighlightBranch(mapNodeUI.GetBranch());
                            }

                            // The node is stored rather than triggered. It runs later through
                            // TryTriggerPendingNode once the branch has been taken.
                            pendingTriggeredNode = mapNodeUI;
                            ChooseBranch(highlightedBranch);
                            return true;
                        }
                        break;
                }
            }
        }

        if (branchChoiceEnabled && triggeredUI != null)
        {
            foreach (PageTurnZone zone in branchChoiceZones)
            {
                if (triggeredUI.IsGameUIComponent(zone))
                {
                    // Hovering a zone highlights its branch. Other inputs fall through to the
                    // zone's own handler.
                    if (triggeredMappingID == InputManager.Controls.PointerEnter)
                    {
                        MapScreen.BranchSelection branchChoice = MapScreen.BranchSelection.NoBranch;
                        switch (zone.direction)
                        {
                            case PageTurnZone.TurnDir.Left:
                                branchChoice = MapScreen.BranchSelection.LeftBranch;
                                break;
                            case PageTurnZone.TurnDir.Right:
                                branchChoice = MapScreen.BranchSelection.RightBranch;
                                break;
                        }

                        if (branchChoice != highlightedBranch)
                        {
                            HighlightBranch(branchChoice);
                        }
                    }

                    if (zone.HandleInputMappingID(triggeredMappingID))
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

	private void HoverNode(MapNodeUI mapNodeUI)
	{
        foreach (var branch in mapNodesByBranch.Values)
		{
			foreach (var mapNode in branch)
			{
				// Passing null clears the hover from every node.
				mapNode.SetHovered(mapNode == mapNodeUI);
			}
		}
	}

	private void HighlightBranch(MapScreen.BranchSelection branchIndex)
	{
		highlightedBranch = branchIndex;
		// Nodes are refreshed only while leaving a battle, because that is the only sequence where
		// RefreshNodes shows highlight states.
		if (saveManager.GetGameSequence() == SaveData.GameSequence.LeavingBattle)
		{
			RefreshNodes(saveManager.GetCurrentDistance());
		}
	}

	private void HandleBranchChoice(PageTurnZone.TurnDir dir)
	{
		switch (dir)
		{
			case PageTurnZone.TurnDir.Left:
				ChooseBranch(MapScreen.BranchSelection.LeftBranch);
				break;
			case PageTurnZone.TurnDir.Right:
				ChooseBranch(MapScreen.BranchSelection.RightBranch);
				break;
		}
	}

	private void ChooseBranch(MapScreen.BranchSelection branch)
	{
		if (branch != MapScreen.BranchSelection.NoBranch)
		{
			BranchChosenSignal.Dispatch(branch);
		}
	}

	public bool TryTriggerPendingNode()
	{
		if (pendingTriggeredNode != null)
		{
			// Trigger the selected node.
			if (pendingTriggeredNode.TryTriggerNode(saveManager, screenManager, () => NodeVisitedSignal.Dispatch()))
			{
				pendingTriggeredNode.SetVisited();
				pendingTriggeredNode = null;
				return true;
			}
		}

		return false;
	}

	public bool CanTriggerPendingNodeEarly()
	{
		// True when a pending node exists whose data cannot be collected straight from the map.
		return pendingTriggeredNode?.GetData() != null && !pendingTriggeredNode.GetData().CanCollectDirectlyFromMap();
	}

	private void WakeUpAllUnfrozenVisuals()
	{
        foreach (var particleSystemObject in particleSystemObjectsToWakeOnUnfreeze)
        {
            particleSystemObject.SetActive(true);
        }
	}

	public void SetLayerNavigatable(bool navigatable) {
		InputManager.ToggleSelectableNavigation(transform, navigatable);
		if (navigatable) {
			// When this section is navigable, navigation moves forward to the next battle node and
			// away from the previous one.
			PreviousBattleNode.OrNull()?.ToggleNavigation(false);
			NextBattleNode.OrNull()?.ToggleNavigation(true);
		}
	}

    public IGameUIComponent GetDefaultGameUISelectable()
    {
        // An open branch choice UI takes the default selection first.
        if (branchChoiceUI && branchChoiceUI.Active) {
            return branchChoiceUI.GetDefaultGameUISelectable();
        }

        bool active = saveManager.GetCurrentDistance() == mapDistance;
        MapScreen.BranchSelection branch = MapScreen.BranchSelection.LeftBranch;
        if (active) {
            // Pick the branch that we're on:
            branch = (MapScreen.BranchSelection)saveManager.GetCurrentBranch();
        }


        // The current branch is tried first, then the NoBranch group. If neither has a node, the
        // next battle node's button is used, or null when no next battle node is set.
        MapNodeUI defaultNode = GetNextAvailableNode(branch, active) ??
                                GetNextAvailableNode(MapScreen.BranchSelection.NoBranch, active);
        return defaultNode?.button ??  NextBattleNode?.button;
    }

    private MapNodeUI GetNextAvailableNode(MapScreen.BranchSelection branch, bool unvisitedOnly)
    {
        IEnumerable<MapNodeUI> branchNodes = mapNodesByBranch.GetValueOrDefault(branch, null);
        if (branchNodes.IsNullOrEmpty()) {
            return null;
        }

        if (unvisitedOnly) {
            // Only the active section filters to unvisited nodes. Other sections may return any
            // node.
            branchNodes = branchNodes.Where(n => n.ActiveAndUnvisited);
        }

        // Order by the node's transform position (highest first):
        branchNodes = branchNodes.OrderByDescending(n => n.transform.position.y);

        return branchNodes.FirstOrDefault();
    }
}
