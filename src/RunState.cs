/*
 * Holds the map layout of one run: one NodeState per distance, each with one or two BranchGroups
 * of map nodes, plus the card rarity buckets and the reward sub-buckets. Setup builds the layout
 * from RunData. It filters the random bucket containers by DLC and covenant or mutator, pops a
 * node from each container whose range covers a distance, and picks a random scenario for that
 * distance. Branches save only node ID strings, so after deserialization LoadMapNodesFromFile must
 * resolve the IDs through AllGameData before any typed query such as RewardsAtDistance returns
 * nodes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using LansaLix;
using LansaLix.Logging;

/// <summary>
/// One distance of the run. LoadFromFile fails as soon as any branch fails, and RunState then drops
/// the whole distance.
/// </summary>
[Serializable]
public class NodeState : IFromFileLoadable
{
    /// <summary>
    /// Keeps two parallel forms of its nodes. The serialized ID lists _nodes and _randomizedNodes
    /// are what gets saved, while _mapNodeData and RandomizedNodesData are not marked for
    /// serialization. The data lists stay empty after a load until LoadFromFile fills them from the
    /// IDs.
    /// </summary>
    [Serializable]
    public class BranchGroup : IFromFileLoadable
    {
        /// <summary>
        /// Builds a new list on each call, fixed nodes first and then randomized ones, so changing
        /// the result does not change the group.
        /// </summary>
        public List<MapNodeData> Nodes => _mapNodeData.Concat(RandomizedNodesData).ToList();
        public List<MapNodeData> RandomizedNodesData { get; private set; } = new List<MapNodeData>();

        [SerializeField]
        private List<string>    _nodes = new List<string>();
        [SerializeField]
        private List<string>    _randomizedNodes = new List<string>();
        private List<MapNodeData> _mapNodeData = new List<MapNodeData>();

        /// <summary>
        /// Appends to the data list and the ID list together so that a save and reload rebuilds the
        /// same nodes.
        /// </summary>
        public void Add(MapNodeData data)
        {
            _mapNodeData.Add(data);
            _nodes.Add(data.GetID());
        }

        /// <summary>
        /// Appends rather than replaces; AddRandomizedMapNodesToDistance calls ResetRandomizedNodes
        /// first to get a replacement.
        /// </summary>
        public void AddRandomizedNodes(IEnumerable<MapNodeData> data)
        {
            RandomizedNodesData.AddRange(data);

            foreach (MapNodeData nodeId in data)
            {
                _randomizedNodes.Add(nodeId.GetID());
            }
        }

        public void ResetRandomizedNodes()
        {
            RandomizedNodesData.Clear();
            _randomizedNodes.Clear();
        }

        /// <summary>
        /// Resolves each saved ID in order, fixed nodes before randomized. The first unknown ID
        /// logs an error and returns false, leaving the lists only partly filled.
        /// </summary>
        public bool LoadFromFile(AllGameData allGameData, SaveManager saveManager)
        {
            foreach (string id in _nodes)
            {
                MapNodeData nodeData = allGameData.FindMapNodeData(id);
                if (nodeData == null)
                {
                    Log.Error(LogGroups.Save, $"Failed to find map node with ID {id} while loading save file.");
                    return false;
                }
                _mapNodeData.Add(nodeData);
            }

            foreach (string id in _randomizedNodes)
            {
                MapNodeData nodeData = allGameData.FindMapNodeData(id);
                if (nodeData == null)
                {
                    Log.Error(LogGroups.Save, $"Failed to find map node with ID {id} while loading save file.");
                    return false;
                }
                RandomizedNodesData.Add(nodeData);
            }

            return true;
        }
    }

    [SerializeField]
    public int scenarioIndex;

    [SerializeField]
    public TrialInfo trialInfo;
    [SerializeField]
    public string bossId;

    [SerializeField]
    public List<BranchGroup> mapNodes = new List<BranchGroup>();
    /// <summary>
    /// Stays -1 until SetChosenBranchAtCurrentDistance stores the player's choice.
    /// </summary>
    [SerializeField]
    public int chosenBranch = -1; // The branch chosen by the player at this distance

    /// <summary>
    /// Setup sets this to zero in battle mode even when RequiresHellforgedDlc is true.
    /// </summary>
    [SerializeField]
    public int requiredCrystals = 0;
    /// <summary>
    /// Set from the distance data alone, so unlike requiredCrystals it does not depend on battle
    /// mode.
    /// </summary>
    public bool RequiresHellforgedDlc;

    public bool LoadFromFile(AllGameData allGameData, SaveManager saveManager)
    {
        // Load data for good measure
        foreach(var branch in mapNodes) {
            if (!branch.LoadFromFile(allGameData, saveManager))
            {
                return false;
            }
        }
        return true;
    }
}

[Serializable]
public class TrialInfo
{
    [SerializeField, HideInInspector]
    public string trialDataId;
    [SerializeField]
    public bool trialEnabled;
}

/// <summary>
/// Pairs a reward ID with its bucket as a serializable list entry, which GetMapNodeBucket searches
/// in order.
/// </summary>
[Serializable]
public class SerializableRewardSubBucket : IFromFileLoadable
{
    [SerializeField]
    public string               rewardId;
    [SerializeField]
    public MapNodeBucket bucket;

    public bool LoadFromFile(AllGameData allGameData, SaveManager saveManager)
    {
        return bucket.LoadFromFile(allGameData, saveManager);
    }

}

[Serializable]
public sealed class RunState
{
    /// <summary>
    /// Bit values can be combined, for example MainClass | SubClass gives 0x3.
    /// </summary>
    [Flags]
    public enum ClassType : byte
    {
        None = 0x0,
        MainClass = 0x1,
        SubClass = 0x2,
        NonClass = 0x4,
    }

    /// <summary>
    /// Returned by index lookups that miss, and also the distance before Setup runs.
    /// </summary>
    public const int                    INVALID_INDEX = -1;

    /// <summary>
    /// Index into nodes for the player's current position; Setup sets it to 0 and IncrementDistance
    /// moves it forward.
    /// </summary>
    [SerializeField]
    private int                         distance = INVALID_INDEX;

    [SerializeField]
    private List<NodeState>             nodes = new List<NodeState>();

    [SerializeField]
    private CardDraftRarityBucket       draftRarityBucketMainClass = new CardDraftRarityBucket();

    [SerializeField]
    private CardDraftRarityBucket       draftRarityBucketSubclass = new CardDraftRarityBucket();

    [SerializeField]
    private List<SerializableRewardSubBucket>          rewardSubBuckets = new List<SerializableRewardSubBucket>();

    /// <summary>
    /// Both buckets receive the same bucket data, so they start out identical.
    /// </summary>
    public void AddCardDraftRarityDataToRun(List<CardDraftRarityBucketData> bucketData)
    {
        draftRarityBucketMainClass.AddBucketData(bucketData);
        draftRarityBucketSubclass.AddBucketData(bucketData);
    }

    public int GetCurrentDistance()
    {
        return distance;
    }

    public int GetRunLength()
    {
        return nodes.Count;
    }

    public void SetDistance(int setDistance)
    {
        this.distance = setDistance;
    }

    public void IncrementDistance()
    {
        ++this.distance;
    }

    /// <summary>
    /// With three distances, distance 3 counts as complete. Before Setup the distance is -1 and
    /// there are no nodes, so the result is false.
    /// </summary>
    public bool IsRunComplete()
    {
        return distance >= this.GetRunLength();
    }

    /// <summary>
    /// A missing distance counts as one branch. A NodeState with no branches, such as the one
    /// UpgradeVersion64To65 adds, gives 0.
    /// </summary>
    public int GetNumBranchesAtDistance(int distance)
    {
        NodeState currentDistance = GetNodeStateAtDistance(distance);
        return currentDistance == null ? 1 : currentDistance.mapNodes.Count;
    }

    // -1 for index will return all matching events
    private List<T> GetMapNodesAtDistanceOfType<T>(int distance, int branch, int index = -1) where T : MapNodeData
    {
        // The branch index is clamped to the last branch, so branch 1 at a single-branch distance
        // reads branch 0.
        List<T> variableMapNodesAtDistance = new List<T>();
        NodeState currentDistance = GetNodeStateAtDistance(distance);
        if (currentDistance != null && currentDistance.mapNodes.Count > 0)
        {
            var branchMapNodes = currentDistance.mapNodes[Mathf.Min(branch, currentDistance.mapNodes.Count - 1)].Nodes;
            foreach (var mapData in branchMapNodes)
            {
                if (mapData is T)
                {
                    variableMapNodesAtDistance.Add((T)mapData);
                }
            }

            // The index counts only matches of type T, not all nodes. For nodes [Reward, Merchant,
            // Merchant], MerchantData index 1 returns the third node. An index out of range logs
            // an error and yields an empty list.
            if (index != -1)
            {
                RewardState.Location location = new RewardState.Location(distance, branch, index);
                if (variableMapNodesAtDistance.HasIndex(index))
                {
                    T node = variableMapNodesAtDistance[index];
                    variableMapNodesAtDistance.Clear();
                    variableMapNodesAtDistance.Add(node);
                }
                else
                {
                    Log.Error(LogGroups.Gameplay, $"Tried to get map node at {location}, but index out of range. Returned list is of size {variableMapNodesAtDistance.Count}");
                    variableMapNodesAtDistance.Clear();
                }
            }
        }
        return variableMapNodesAtDistance;
    }

    public List<RandomMapDataContainer> RandomMapNodesAtDistance(int distance, int branch)
    {
        return GetMapNodesAtDistanceOfType<RandomMapDataContainer>(distance, branch);
    }


    public List<RewardNodeData> RewardsAtDistance(int distance, int branch)
    {
        return GetMapNodesAtDistanceOfType<RewardNodeData>(distance, branch);
    }


    public List<StoryEventPoolData> EventsAtDistance(int distance, int branch)
    {
        return GetMapNodesAtDistanceOfType<StoryEventPoolData>(distance, branch);
    }


    /// <summary>
    /// Merchants are the only type whose lookup exposes the index filter; the other wrappers return
    /// every match.
    /// </summary>
    public List<MerchantData> MerchantsAtDistance(int distance, int branch, int index = -1)
    {
        return GetMapNodesAtDistanceOfType<MerchantData>(distance, branch, index);
    }

    public int GetScenarioIndexAtCurrentDistance()
    {
        return this.GetScenarioIndex(distance);
    }

    /// <summary>
    /// Returns INVALID_INDEX for an out-of-range distance, after GetNodeStateAtDistance has logged
    /// a warning.
    /// </summary>
    public int GetScenarioIndex(int atDistance)
    {
        NodeState curNodeData = GetNodeStateAtDistance(atDistance);
        if (curNodeData == null)
        {
            // technically this should not get hit, but just in case, return a safe value
            return INVALID_INDEX;
        }
        return curNodeData.scenarioIndex;
    }

    public CardDraftRarityBucket GetMainClassCardRarityBucket()
    {
        return draftRarityBucketMainClass;
    }

    public CardDraftRarityBucket GetSubclassCardRarityBucket()
    {
        return draftRarityBucketSubclass;
    }

    /// <summary>
    /// Returns the first entry with a matching ID, or null when no ID matches.
    /// </summary>
    public MapNodeBucket GetMapNodeBucket(string id)
    {
        foreach(var container in rewardSubBuckets)
        {
            if (container.rewardId == id)
            {
                return container.bucket;
            }
        }
        return null;
    }

    public void AddMapNodeBucket(string id, MapNodeBucket mapNodeBucket)
    {
        var subBucket = new SerializableRewardSubBucket
        {
            rewardId = id,
            bucket = mapNodeBucket
        };
        // Does not check for an existing ID, so if an ID is added twice, GetMapNodeBucket keeps
        // returning the earlier entry.
        rewardSubBuckets.Add(subBucket);
    }

    public struct SetupData
    {
        public RunData runData;
        public List<RelicState> covenantsAndMutators;
        public List<DLC> enabledDlcs;
        public MetagameSaveData metagameSaveData;
        public bool isBattleMode;
    }

    public void Setup(SetupData setupData)
    {
        RunData runData = setupData.runData;
        // Resets the position and clears nodes, so calling Setup again rebuilds the layout from
        // scratch.
        distance = 0;

        Log.Verbose(LogGroups.Gameplay, "Running RunState.Setup for " + runData.name);

        nodes.Clear();

        List<MapNodeBucketContainer> randomBucket = runData.GetRandomMapNodeData();
        // Walks backwards so that RemoveAt does not skip the entry after a removed one. A
        // container survives only if its DLCs are enabled, its required covenant or mutator is
        // present and no excluded one is. Survivors are initialized before any pops.
        for (var i = randomBucket.Count - 1; i >= 0; --i)
        {
            int distanceContrib = 1; // at least one of the bucket container is based on distnaces, so count as valid
            var bucketData = randomBucket[i];
            if (distanceContrib > 0 && bucketData.HasRequiredDlcs(setupData.enabledDlcs) && bucketData.HasRequiredCovenantOrMutator(setupData.covenantsAndMutators) && !bucketData.HasExcludedCovenantOrMutator(setupData.covenantsAndMutators))
            {
                bucketData.Initialize();
            }
            else
            {
                randomBucket.RemoveAt(i);
            }
        }

        for (int i = 0; i < runData.GetNumDistances(); ++i)
        {
            var distanceData = runData.GetDistanceData(i);
            NodeState state = new NodeState();
            // A distance has at most two branches.
            int numBranches = distanceData.WillBranch() ? 2 : 1;

            for (var j = 0; j < numBranches; ++j)
            {
                state.mapNodes.Add(new NodeState.BranchGroup());
            }

            // For each bucket that overlaps with this distance,
            // Put all the items in the bucket in this node
            foreach (var bucketData in randomBucket)
            {
                if (bucketData.DistanceInRange(i))
                {
                    // Each container pops once for every distance in its range, so a range
                    // covering distances 2 to 4 pops three times. The same popped node goes into
                    // every branch.
                    var mapNodeData = bucketData.Bucket.Pop();
                    for (var j = 0; j < numBranches; ++j)
                    {
                        state.mapNodes[j].Add(mapNodeData);
                    }
                }
            }

            List<ScenarioData> scenarioDatas = new List<ScenarioData>();
            List<int> selectableScenarios = new List<int>();
            distanceData.GetAllScenarioDatas(scenarioDatas);

            for (var j = 0; j < scenarioDatas.Count; ++j)
            {
                selectableScenarios.Add(j);
            }

            // Draws through RngId.SetupRun. Because selectableScenarios holds 0 to n-1, the drawn
            // index equals the scenario index it selects.
            int randomIndex = this.GetRandomValidIndex(selectableScenarios);
            int selectedScenario = selectableScenarios[randomIndex];

            state.scenarioIndex = selectedScenario;
            state.RequiresHellforgedDlc = distanceData.GetHellforgedDlcRequiredCrystals() > 0;
            state.requiredCrystals = !setupData.isBattleMode ? distanceData.GetHellforgedDlcRequiredCrystals() : 0;

            nodes.Add(state);
        }
    }

    /// <summary>
    /// Appends a NodeState with no branches that is flagged as needing the Hellforged DLC, so
    /// GetRunLength grows by one.
    /// </summary>
    public void UpgradeVersion64To65()
    {
        NodeState state = new NodeState();
        state.RequiresHellforgedDlc = true;
        nodes.Add(state);
    }

    public bool IsSetUp()
    {
        return nodes.Count > 0;
    }

    /// <summary>
    /// Must run after deserialization and before map queries. Removing a failed distance moves
    /// every later distance down one index.
    /// </summary>
    public void LoadMapNodesFromFile(AllGameData allGameData, SaveManager saveManager)
    {
        // iterate backward so we can remove invalid states
        for(int i = nodes.Count - 1; i >= 0; --i) 
        {
            if (!nodes[i].LoadFromFile(allGameData, saveManager))
            {
                nodes.RemoveAt(i);
            }
        }

        // iterate backward so we can remove invalid buckets
        for(int i = rewardSubBuckets.Count - 1; i >= 0; --i)
        {
            if (!rewardSubBuckets[i].LoadFromFile(allGameData, saveManager))
            {
                rewardSubBuckets.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Replaces only the randomized nodes of the branch; nodes added by Setup stay. The nodes
    /// parameter hides the field of the same name.
    /// </summary>
    public void AddRandomizedMapNodesToDistance(int distance, int branch, List<MapNodeData> nodes)
    {
        NodeState node = this.GetNodeStateAtDistance(distance);
        if (node == null)
        {
            Log.Error(LogGroups.Gameplay, $"No distance node exists in run state for distance {distance}");
            return;
        }

        if (this.GetNumBranchesAtDistance(distance) <= branch)
        {
            Log.Error(LogGroups.Gameplay, $"No branch index {branch} exists in run state for distance {distance}");
            return;
        }

        var branchGroup = node.mapNodes[branch];
        branchGroup.ResetRandomizedNodes();
        branchGroup.AddRandomizedNodes(nodes);
    }

    public void SetChosenBranchAtCurrentDistance(int branch)
    {
        // Does nothing, apart from the logged warning, when the current distance has no node, for
        // example -1 before Setup.
        NodeState node = this.GetNodeStateAtDistance(distance);
        if (node != null)
        {
            node.chosenBranch = branch;
        }
    }

    public int GetChosenBranchAtDistance(int distance)
    {
        // Unlike GetNodeStateAtDistance, a miss here logs no warning.
        return nodes.HasIndex(distance) ? nodes[distance].chosenBranch : INVALID_INDEX;
    }

    public override string ToString()
    {
        return nodes.Print();
    }

    /// <summary>
    /// Null entries are skipped before the random pick. IndexOf then maps the pick back to the
    /// first equal element of the original list, so for [a, null, b] picking b gives 2. A null or
    /// all-null list gives INVALID_INDEX.
    /// </summary>
    private int GetRandomValidIndex<T>(List<T> dataList)
    {
        List<T> validList = dataList?.Where(d => d != null).ToList();
        if (validList == null || validList.Count == 0)
        {
            return INVALID_INDEX;
        }

        T data = validList.RandomElement(RngId.SetupRun);
        return dataList.IndexOf(data);
    }

    public NodeState GetNodeStateAtDistance(int distance)
    {
        // Out-of-range distances, including INVALID_INDEX before Setup, log a warning and return
        // null.
        if (!CoreUtil.INRANGE(distance, 0, nodes.Count - 1))
        {
            Log.Warning(LogGroups.Gameplay, "No NodeState has been set up in RunState for distance " + distance);
            return null;
        }

        return nodes[distance];
    }
}
