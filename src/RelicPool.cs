/*
 * Scriptable asset that holds an editor-ordered list of collectable relics and serves it as a
 * reward pool. GetFilteredChoices gives the shared PoolRewardData filter a reduction step that,
 * with a save manager, narrows choices to the FTUE blessing pool until the FTUE scenario has been
 * seen, then drops reserved relics and those whose DLC is not enabled for the current run.
 * Contains and FindRelic scan the list linearly, and Contains is what lets another pool serve as
 * the FTUE whitelist here.
 */
using System.Collections.Generic;
using System.Linq;

using LansaLix;
using LansaLix.Logging;

using Malee;
using UnityEngine;

using IRewardPool = PoolRewardData.IRewardPool<CollectableRelicData>;

[CreateAssetMenu(fileName = "RelicPool", menuName = "Hades/RelicPool", order = 2208)]
public sealed class RelicPool : ScriptableObject, IRewardPool
{
    [SerializeField, Reorderable(elementNameProperty: "Blessing")] private RelicDataList relicDataList = new RelicDataList();

    // IRewardPool<CollectableRelicData>
    public List<CollectableRelicData> GetAllChoices() {
        // A new list, so callers may change it without altering the asset's list.
        return new List<CollectableRelicData>(relicDataList);
    }

    public List<CollectableRelicData> GetFilteredChoices(PoolRewardData.RandomChoiceData randomChoiceData = null) {
        // reduction lambda executes an initial reduction of possible rewards before weighted selection
        PoolRewardData.ReductionDelegate<CollectableRelicData> reductionDelegate = (IEnumerable<CollectableRelicData> listQuery, SaveManager saveManager) => {
            if (saveManager != null) {
                // Null choice data means the FTUE restriction applies.
                bool ignoreFtuePool = randomChoiceData?.ignoreFtuePool ?? false;
                // If the current save data doesn't have the FTUE scenario bit S/V'd yet, it means the player hasn't seen the FTUE blessing screen yet
                if (!saveManager.GetHasSeenFtueScenario() && !ignoreFtuePool)
                {
                    // Only show blessings from FTUE pool
                    RelicPool blessingPool = saveManager.GetBalanceData().GetFtueBlessingPool();
                    // Without a configured FTUE pool the restriction is skipped and only a warning
                    // is logged.
                    if (blessingPool != null)
                    {
                        // Where is lazy, so these filters stack and only run when the shared
                        // filter enumerates the query.
                        listQuery = listQuery.Where((CollectableRelicData relic) => blessingPool.Contains(relic));
                    }
                    else
                    {
                        Log.Warning(LogGroups.AssetLoading, "Could not find FTUE blessing pool to load from.");
                    }
                }

                // filter out any already reserved blessings for this reward set
                listQuery = listQuery.Where((CollectableRelicData relic) => !saveManager.IsRelicReserved(relic.GetID()));

                // filter out any blessings that require a locked DLC
                listQuery = listQuery.Where((CollectableRelicData relic) => saveManager.IsDlcEnabledForCurrentRun(relic.GetRequiredDLC()));
            }
            else {
                // Without a save manager the query is returned unreduced after logging an error.
                Log.Error(LogGroups.AssetLoading, "We can't actually get relic pool rewards if the save manager is null!");
            }
            return listQuery;
        };

        return PoolRewardData.GetFilteredChoices(new PoolRewardData.RandomChoiceParameters<CollectableRelicData>()
        {
            list = relicDataList,
            randomChoiceData = randomChoiceData,
            initialReduction = reductionDelegate,
            rarityTicketType = PoolRewardData.RarityTicketType.Relic
        });;
    }

    public bool Contains(CollectableRelicData otherRelic) {
        foreach (CollectableRelicData relicData in relicDataList) {
            // Matches by ==, that is the same asset, not an equal ID.
            if (relicData == otherRelic) { return true; }
        }
        return false;
    }

    public CollectableRelicData FindRelic(string relicID) {
        foreach (CollectableRelicData relicData in relicDataList) {
            // Null entries are skipped, the first ID match wins, and null is returned when nothing
            // matches.
            if (relicData != null && relicData.GetID() == relicID) {
                return relicData;
            }
        }

        return null;
    }

    [System.Serializable] private class RelicDataList : ReorderableArray<CollectableRelicData> { }
}
