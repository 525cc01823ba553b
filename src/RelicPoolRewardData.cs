/*
 * Grants a single relic drawn from a relic pool, reusing a saved pick when the save has one for
 * the given id. Pregeneration runs the same gather with a null id to force a fresh draw, then
 * records every resulting relic reward in the save.
 */
using LansaLix.Logging;
using UnityEngine;
using System.Collections.Generic;

public sealed class RelicPoolRewardData : PoolRewardData
{
    [Space]
    [SerializeField] private RelicPool relicPool;

    public override void GatherGrantableRewards(ICollection<GrantableRewardData> rewardsList, SaveManager saveManager, PregeneratedRewardID pregenId, ICollection<GrantableRewardData> excludeList = null,  bool fromReroll = false)
    {
        if (GatherPregeneratedReward(rewardsList, saveManager, pregenId, fromReroll))
        {
            return;
        }

        // Reached when no id was given or nothing matched; the draw itself is left to the shared
        // pool helper.
        GenerateGrantableReward<CollectableRelicData, RelicRewardData>(relicPool, rewardsList, saveManager);
    }

    public override void GatherAllPossibleRewards(ICollection<GrantableRewardData> rewardsList)
    {
        GenerateAllPossibleRewards<CollectableRelicData, RelicRewardData>(relicPool, rewardsList);
    }

    public override void PregenerateRelicRewards(IRewardGiver giver, RewardState.Location location, SaveManager saveManager, bool fromReroll = false)
    {
        var sampleRewards = new List<GrantableRewardData>();
        GatherGrantableRewards(sampleRewards, saveManager, null);

        foreach (var reward in sampleRewards)
        {
            // A non-relic reward is reported and then skipped rather than stored.
            Log.Assert(reward is RelicRewardData, LogGroups.Save, $"Expected RelicPoolRewardData to reward a RelicRewardData, instead it rewarded a {reward.GetType()}");
            if (reward is RelicRewardData relicReward)
            {
                saveManager.AddPregeneratedRelicReward(giver, location, relicReward, fromReroll);
            }
        }
    }

    private bool GatherPregeneratedReward(ICollection<GrantableRewardData> rewardsList, SaveManager saveManager, PregeneratedRewardID pregenId, bool fromReroll)
    {
        if (pregenId == null)
        {
            return false;
        }

        // fromReroll selects the rerolled list instead of the normal one.
        var relicSource = fromReroll ? saveManager.GetRerolledPregeneratedRelicRewards() : saveManager.GetPregeneratedRelicRewards();
        var found = false;
        
        foreach (var pregenReward in relicSource)
        {
            if (pregenReward.id.Equals(pregenId))
            {
                // Every matching entry is added; one whose id no longer resolves in game data is
                // ignored.
                var grantableReward = saveManager.GetAllGameData().FindRewardData(pregenReward.grantableRewardDataID);
                if (grantableReward != null)
                {
                    found = true;
                    rewardsList.Add(grantableReward);
                }
            }
        }

        // With a non-null id, finding nothing logs an error and returns false, so the caller draws
        // a new relic.
        if (!found)
        {
            Log.Error(LogGroups.Engine, $"Failed to find pre-generated reward for {pregenId} (sourceList={relicSource.Count}, fromReroll={fromReroll}");
            return false;
        }

        return true;
    }
}
