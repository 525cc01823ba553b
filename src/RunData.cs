/*
 * Asset holding the data used to set up a run: the starting champion upgrade reward, the required
 * and optional starting event pools with a count cap, per-distance node data, alternative map node
 * bucket lists, and draft rarity floors. Each list is a private non-generic subclass of
 * ReorderableArray, and the getters are the only way to read it. GetDistanceData returns null
 * outside 0..Length-1. The two list getters return new lists, so callers can add or remove entries
 * without changing the asset's arrays.
 */
using LansaLix;
using UnityEngine;
using System.Collections.Generic;
using Malee;

[CreateAssetMenu(fileName = "RunData", menuName = "Hades/RunData", order = 2302)]
public sealed class RunData : ScriptableObject
{
    [System.Serializable] private class NodeDistanceDataList : ReorderableArray<NodeDistanceData> { }
    [System.Serializable] private class MapNodeBucketLists : ReorderableArray<MapNodeBucketList> { }
    [System.Serializable] private class CardRarityBucketList : ReorderableArray<CardDraftRarityBucketData> { }
    
    [SerializeField]
    private ChampionUpgradeRewardData startingChampionUpgradeRewardData;
    
    [SerializeField]
    private StoryEventPoolData requiredStartingEventPoolData; //these are added first at the start of each run
    
    [SerializeField]
    private StoryEventPoolData startingEventPoolData; //pool for possible starting encounters 
    
    [SerializeField]
    private int maxStartingEventCount;
    
    [Space]
    [SerializeField, Reorderable]
    [Tooltip("Each element represents a distance from the first battle")]
    private NodeDistanceDataList nodeDistanceData = null;

    [Space]
    [SerializeField, Reorderable]
    [Tooltip("Determines which map nodes appear where and when")]
    private MapNodeBucketLists mapNodeBucketLists = null;

    [Space]
    [SerializeField, Reorderable]
    [Tooltip("Define the rarity floors for drafts shown in the game.")]
    private CardRarityBucketList cardRarityBucketList = null;

    public ChampionUpgradeRewardData GetStartingChampionUpgradeRewardData() => startingChampionUpgradeRewardData;
    
    public StoryEventPoolData GetRequiredStartingEventPool() => requiredStartingEventPoolData;
    public StoryEventPoolData GetStartingEventPoolData() => startingEventPoolData;
    public int GetMaxStartingEventCount() => maxStartingEventCount;

    public int GetNumDistances()
    {
        return nodeDistanceData.Length;
    }
    
    /// <summary>
    /// For example, with 3 entries, index 3 or -1 returns null instead of throwing.
    /// </summary>
    public NodeDistanceData GetDistanceData(int atIndex)
    {
        if (!CoreUtil.INRANGE(atIndex, 0, nodeDistanceData.Length-1))
        {
            return null;
        }
        
        return nodeDistanceData[atIndex];
    }

    public List<MapNodeBucketContainer> GetRandomMapNodeData()
    {
        // Chooses one whole bucket list per call, using the SetupRun random stream.
        var randomBucket = CoreUtil.RandomElement(mapNodeBucketLists, RngId.SetupRun);
        return new List<MapNodeBucketContainer>(randomBucket.BucketList);
    }

    public List<CardDraftRarityBucketData> GetCardDraftRarityData()
    {
        return new List<CardDraftRarityBucketData>(this.cardRarityBucketList);
    }
}
