/*
 * Picks one reward at random from a configured list, skipping entries the save manager says cannot
 * be granted, and can also hand out every configured reward unfiltered.
 */
using System.Collections.Generic;
using Malee;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

public sealed class RandomRewardData : RewardData
{
    [Header("Random Reward Data")]
    [Reorderable]
    [SerializeField]
    private RandomGrantableRewardDataList rewards;

    public override void GatherGrantableRewards(ICollection<GrantableRewardData> rewardsList,
        SaveManager saveManager, PregeneratedRewardID pregenId, ICollection<GrantableRewardData> excludeList = null,
        bool fromReroll = false)
    {
        List<GrantableRewardData> possibleRewards = new List<GrantableRewardData>(this.rewards.Count);
        foreach (GrantableRewardData rewardData in rewards)
        {
            // Without a save manager every configured reward is a candidate.
            if (saveManager == null || rewardData.CanBeGranted(saveManager))
            {
                possibleRewards.Add(rewardData);
            }
        }
        // No grantable candidate logs an error and adds nothing to the list.
        if (possibleRewards.Count <= 0)
        {
            Log.Error(LogGroups.Gameplay, $"Cannot generate a random merchant reward.");
            return;
        }

        // The picked configured asset itself is added, not a new instance.
        GrantableRewardData selectedReward = possibleRewards[RandomManager.Range(0, possibleRewards.Count, RngId.Rewards)];
        rewardsList.Add(selectedReward);
    }
    
    /// <summary>
    /// Adds every entry, ignoring CanBeGranted.
    /// </summary>
    public override void GatherAllPossibleRewards(ICollection<GrantableRewardData> rewardsList)
    {
        foreach (GrantableRewardData rewardData in rewards)
        {
            rewardsList.Add(rewardData);
        }
    }
    
    [System.Serializable]
    public class RandomGrantableRewardDataList : ReorderableArray<GrantableRewardData>
    {
    }
}
