/*
 * Asset holding a reorderable list of champion cards, each with its upgrade list. Callers can read
 * the distinct cards or a copy of all entries.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Malee;

[CreateAssetMenu(fileName = "RandomChampionPool", menuName = "Hades/RandomChampionPool", order = 2010)]
public sealed class RandomChampionPool : ScriptableObject
{
    [System.Serializable]
    class ChampionDataList : ReorderableArray<GrantedChampionInfo> { }

    [System.Serializable]
    public class GrantedChampionInfo
    {
        [SerializeField]
        public CardData championCard;

        [SerializeField]
        public List<CardUpgradeData> upgrades;
    }

    [SerializeField]
    [Reorderable(null, "Champion Info", null)]
    ChampionDataList championInfoList = new ChampionDataList();

    /// <summary>
    /// The HashSet collapses repeated cards. The returned order need not match the list order.
    /// </summary>
    public List<CardData> GetAllUniqueCards()
    {
        var championCardSet = new HashSet<CardData>();

        foreach (var championInfo in championInfoList)
        {
            championCardSet.Add(championInfo.championCard);
        }

        return championCardSet.ToList();
    }

    public List<GrantedChampionInfo> GetAllChampions()
    {
        // A new list, so callers can add or remove entries without touching the asset. The entry
        // objects themselves are shared.
        return new List<GrantedChampionInfo>(championInfoList);
    }
}
