/*
 * Map node that stands for a random pick among its child nodes. In normal mode each call drops
 * children whose ignorable nodes include any of the caller's nodes, picks one of the rest, and
 * resolves nested containers recursively. In bucket mode the filtered list is built once and
 * stored in SaveManager under this node's ID. Later calls pop from that stored bucket, so picks
 * are drawn without replacement while it lasts. Class filters and the relic override apply only
 * when the bucket is first built.
 */
using JetBrains.Annotations;
using Malee;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[System.Serializable]
[CreateAssetMenu(fileName = "RandomMapDataContainer", menuName = "Hades/RandomMapDataContainer", order = 2110)]
public sealed class RandomMapDataContainer : MapNodeData
{
    [System.Serializable]
    class MapNodeDataList : ReorderableArray<MapNodeData> { }

    [Space]
    [Header("Random Map Data Container")]
    [SerializeField]
    bool isBucket = false;

    [SerializeField]
    bool disallowDuplicatesOnSameSection;

    /// <summary>
    /// Read only while building a bucket. MainClass or SubClass keeps class-restricted rewards only
    /// when their class matches. None keeps them all.
    /// </summary>
    [SerializeField]
    [Tooltip("Only specify if we will use the filter. None is the same as everything.")]
    [FormerlySerializedAs("classTypeOverride")]
    private RunState.ClassType _classTypeOverride = RunState.ClassType.None;
    public RunState.ClassType ClassTypeOverride => _classTypeOverride;

    /// <summary>
    /// When set and the RelicEffectRandomizeRandomContainers effect is active, the class filter is
    /// reversed and the bucket is shuffled.
    /// </summary>
    [SerializeField]
    bool allowMutatorOverride; // "AnyClassRandomMapData" relic effect usage
    public bool AllowMutatorOverride => allowMutatorOverride;

    [SerializeField]
    [Reorderable]
    MapNodeDataList mapNodeDataList = new MapNodeDataList();

    public bool DisallowDuplicatesOnSameSection => disallowDuplicatesOnSameSection;

    /// <summary>
    /// Scratch list reused by every normal-mode call. It is cleared and refilled each time.
    /// </summary>
    List<MapNodeData> toProcessMapNodes = new List<MapNodeData>();

    public MapNodeData GetMapNodeData(SaveManager saveManager, RelicManager relicManager, [CanBeNull] List<MapNodeData> ignorableNodes = null)
    {
        // A null argument becomes an empty list, so the Count and Contains calls below work.
        ignorableNodes = ignorableNodes ?? new List<MapNodeData>();

        if (isBucket)
        {
            return GetMapNodeBucketData(saveManager, relicManager, ignorableNodes);
        }
        else
        {
            toProcessMapNodes.Clear();
            toProcessMapNodes.AddRange(mapNodeDataList);

            if (ignorableNodes.Count > 0)
            {
                //Gather data for invalid nodes
                for (int i = toProcessMapNodes.Count - 1; i >= 0; i--)
                {
                    // The loop runs from the end so RemoveAt doesn't shift entries not yet
                    // visited. A child is dropped as soon as one of the caller's nodes is in its
                    // own ignorable list, and a null list keeps the child.
                    var ignorablesForMapNode = toProcessMapNodes[i].GetIgnorableNodes();
                    if (ignorablesForMapNode?.Count > 0)
                    {
                        foreach (var ignoreableNode in ignorableNodes)
                        {
                            if (ignorablesForMapNode.Contains(ignoreableNode))
                            {
                                toProcessMapNodes.RemoveAt(i);
                                break;
                            }
                        }
                    }
                }
            }

            if (toProcessMapNodes.Count <= 0)
            {
                return null;  // all nodes are excluded
            }

            // A uniform pick among the children that remain.
            int dataIndex = RandomManager.Range(0, toProcessMapNodes.Count, RngId.Rewards);
            var mapNodeData = toProcessMapNodes[dataIndex];

            if (mapNodeData is RandomMapDataContainer randomMap)
            {
                // The nested container is called without the ignorable list, so it filters nothing
                // at its level.
                return randomMap.GetMapNodeData(saveManager, relicManager);
            }
            return mapNodeData;

        }
    }

    private List<MapNodeData> GetCopyOfMapNodeDataList()
    {
        return new List<MapNodeData>(mapNodeDataList);
    }

    private MapNodeData GetMapNodeBucketData(SaveManager saveManager, RelicManager relicManager, List<MapNodeData> ignorableNodes)
    {
        // Keyed by this node's ID. Once stored, the filtering below is skipped on every later
        // call.
        MapNodeBucket mapNodeBucket = saveManager.GetMapNodeBucket(GetID());
        if (mapNodeBucket == null)
        {
            mapNodeBucket = new MapNodeBucket();
            List<MapNodeData> copyList = GetCopyOfMapNodeDataList();

            //filter classes
            bool changeTheRules = AllowMutatorOverride && relicManager.GetRelicEffect<RelicEffectRandomizeRandomContainers>() != null;
            // With the override active, rewards tied to the player's main or sub class are
            // removed, leaving only rewards for other classes.
            if (changeTheRules)
            {
                //remove rewards with class
                for (int i = copyList.Count - 1; i >= 0; i--)
                {
                    if (copyList[i] is RewardNodeData rewardNodeData && rewardNodeData.RequiredClass != null)
                    {
                        if (rewardNodeData.RequiredClass == saveManager.GetMainClass() || rewardNodeData.RequiredClass == saveManager.GetSubClass())
                        {
                            copyList.RemoveAt(i);
                        }
                    }
                }
            }
            else
            {
                //Easy cases to filter directly from the bucket
                for (int i = copyList.Count - 1; i >= 0; i--)
                {
                    if (copyList[i] is RewardNodeData rewardNodeData && rewardNodeData.RequiredClass != null)
                    {
                        // None matches neither branch, so every class-restricted reward is kept.
                        if (ClassTypeOverride == RunState.ClassType.MainClass)
                        {
                            if (saveManager.GetMainClass() != rewardNodeData.RequiredClass)
                            {
                                copyList.RemoveAt(i);
                            }
                        }
                        else if (ClassTypeOverride == RunState.ClassType.SubClass)
                        {
                            if (saveManager.GetSubClass() != rewardNodeData.RequiredClass)
                            {
                                copyList.RemoveAt(i);
                            }
                        }
                    }
                }
            }

            //DOUBLE ITERATION! First run handled all the rewards for required class
            //Hard class filtering now ( story event with NotCurrentClasses() as an example )
            for (int i = copyList.Count - 1; i >= 0; i--)
            {
                // Second pass, separate from the class filter: drops any node whose ignorable list
                // shares an entry with the caller's list.
                var ignorablesForMapNode = copyList[i].GetIgnorableNodes();
                if (ignorablesForMapNode?.Count > 0)
                {
                    foreach (var ignoreableNode in ignorablesForMapNode)
                    {
                        if (ignorableNodes.Contains(ignoreableNode))
                        {
                            copyList.RemoveAt(i);
                            break;
                        }
                    }
                }
            }


            // Shuffled only under the relic override. Otherwise the authored order is handed to
            // the bucket.
            if (changeTheRules && copyList.Count > 0)
            {
                copyList.Shuffle(RngId.Rewards);
            }

            mapNodeBucket.AddBucketData(new List<MapNodeBucketData>
            {
                new MapNodeBucketData(copyList),
            });
            // Saved so later calls, and the recursion below, reuse the same bucket.
            saveManager.AddMapNodeBucket(GetID(), mapNodeBucket);
        }

        // now we have map node bucket and are in "IsBucket"
        {
            MapNodeData result = null;
            //Loop to evaluate recurring ignorables resolutions
            bool evaluateIgnorables;

            // The caller's ignorable list can change between calls, so each popped node is checked
            // again. An excluded node is consumed and another is popped.
            do
            {
                evaluateIgnorables = false;
                result = mapNodeBucket.Pop();

                //Evaluate all recurring excludable nodes!
                var ignorablesForMapNode = result.GetIgnorableNodes();
                if (ignorablesForMapNode?.Count > 0)
                {
                    foreach (var ignoreableNode in ignorablesForMapNode)
                    {
                        if (ignorableNodes.Contains(ignoreableNode))
                        {
                            //Re-evaluate
                            result = null;
                            evaluateIgnorables = true;
                        }
                    }
                }

                // An excluded result is already null here, so it never recurses. A surviving
                // nested container is resolved through its own bucket with the same ignorable
                // list.
                if (result is RandomMapDataContainer randomMap)
                {
                    return randomMap.GetMapNodeBucketData(saveManager, relicManager, ignorableNodes);
                }

            } while (evaluateIgnorables);


            return result;
        }
    }

    public override void CollectAllPossibleRewardDatas(HashSet<GrantableRewardData> intoSet)
    {
        // Gathers from every non-null child, with no class, ignorable or bucket filtering.
        foreach (MapNodeData mapNodeData in mapNodeDataList)
        {
            if (mapNodeData != null)
            {
                mapNodeData.CollectAllPossibleRewardDatas(intoSet);
            }
        }
    }
}
