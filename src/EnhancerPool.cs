/*
 * Scriptable asset that holds an editor-ordered list of enhancers and serves it as a reward pool.
 * GetFilteredChoices hands the list to the shared PoolRewardData filter with the enhancer rarity
 * ticket type and no extra reduction step.
 */
using System.Collections.Generic;
using Malee;
using UnityEngine;

using IRewardPool = PoolRewardData.IRewardPool<EnhancerData>;

[CreateAssetMenu(fileName = "EnhancerPool", menuName = "Hades/EnhancerPool", order = 2209)]
public sealed class EnhancerPool : ScriptableObject, IRewardPool
{
    [SerializeField, Reorderable(elementNameProperty: "Enhancer")] private RelicDataList relicDataList = new RelicDataList();

    // IRewardPool<EnhancerData>
    public List<EnhancerData> GetAllChoices() {
        // A new list, so callers may add or remove entries without altering the asset's list.
        return new List<EnhancerData>(relicDataList);
    }

    /// <summary>
    /// The choice data may be null; it is passed through unchanged.
    /// </summary>
    public List<EnhancerData> GetFilteredChoices(PoolRewardData.RandomChoiceData randomChoiceData = null) {
        return PoolRewardData.GetFilteredChoices(new PoolRewardData.RandomChoiceParameters<EnhancerData>()
        {
            list = relicDataList,
            randomChoiceData = randomChoiceData,
            rarityTicketType = PoolRewardData.RarityTicketType.Enhancer
        });
    }

    [System.Serializable] private class RelicDataList : ReorderableArray<EnhancerData> { }
}
