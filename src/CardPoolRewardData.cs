/*
 * Pool reward backed by a CardPool: both gather methods hand the pool to the base-class generic
 * helpers, with CardData as the item type and CardRewardData as the reward type that is produced.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class CardPoolRewardData : PoolRewardData
{
    [Space]
    [SerializeField] CardPool cardPool;

    public override void GatherGrantableRewards(ICollection<GrantableRewardData> rewardsList, SaveManager saveManager,
                                                PregeneratedRewardID pregenId,
                                                ICollection<GrantableRewardData> excludeList = null,
                                                bool fromReroll = false)
    {
        // pregenId, excludeList and fromReroll are not passed on, so they do not change what this
        // pool generates.
        GenerateGrantableReward<CardData, CardRewardData>(cardPool, rewardsList, saveManager);
    }

    public override void GatherAllPossibleRewards(ICollection<GrantableRewardData> rewardsList)
    {
        GenerateAllPossibleRewards<CardData, CardRewardData>(cardPool, rewardsList);
    }
}
