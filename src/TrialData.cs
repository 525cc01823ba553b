/*
 * A game data asset pairing a sin with a reward and acting as a reward giver. GetReward gathers
 * grantable options from its RewardData at the current distance and picks one with the Trials
 * random stream.
 */
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

[CreateAssetMenu(fileName = "TrialData", menuName = "Hades/TrialData", order = 2210)]
public sealed class TrialData : GameData, IRewardGiver
{
    [SerializeField] private SinsData sin;
    [SerializeField] private RewardData reward;
    public SinsData Sin => sin;
    public RewardData Reward => reward;
    
    /// <summary>
    /// The giver ID is this data's own ID.
    /// </summary>
    public string GetRewardGiverID() => GetID();

    public GrantableRewardData GetReward(List<GrantableRewardData> previousRewards, SaveManager saveManager)
    {
        // The pregenerated reward ID is built from this trial and the save's current distance.
        var pregeneratedRewardID = new PregeneratedRewardID(this, distance: saveManager.GetCurrentDistance(), 0, 0);
        var allRewardsOptions = new List<GrantableRewardData>();
        reward.GatherGrantableRewards(allRewardsOptions, saveManager, pregeneratedRewardID);
        // When gathering yields nothing, an error is logged and null is returned, so callers must
        // handle null.
        if (allRewardsOptions.Count <= 0)
        {
            Log.Error(LogGroups.Gameplay, "Pruned trial rewards and got no rewards, possibly due to duplicates. Returning null.");
            return null;
        }
        // Picks one gathered option through the Trials random stream.
        return allRewardsOptions[RandomManager.Range(0, allRewardsOptions.Count, RngId.Trials)];
    }
}
