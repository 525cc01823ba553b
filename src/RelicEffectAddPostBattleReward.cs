/*
 * Adds the rewards from this relic's configured reward data to the post-battle reward list.
 * Rewards are pregenerated by distance only when the source relic is a mutator. If no reward is
 * produced, an error is logged and the relic does not notify.
 */
using LansaLix.Logging;
using System.Collections.Generic;

public class RelicEffectAddPostBattleReward : RelicEffectBase
{

    public void AddPostBattleReward(PostBattleRewardRelicEffectParams relicEffectParams)
    {
        RewardData rewardData = _srcRelicEffectData.GetParamReward();

        List<GrantableRewardData> grantableRewards = new List<GrantableRewardData>(capacity: 1);

        // Only set preGeneratedRewardID if the relic is from a mutator (determinism is impossible in every other case).
        PregeneratedRewardID preGeneratedRewardID_ = _srcRelicData is MutatorData mutatorData
            ? new PregeneratedRewardID(mutatorData, relicEffectParams.saveManager.GetCurrentDistance(), 0, 0)
            : null;

        // A null reward leaves the list empty, which falls into the error path below.
        rewardData?.GatherGrantableRewards(grantableRewards, relicEffectParams.saveManager, preGeneratedRewardID_);

        if (grantableRewards.Count <= 0)
        {
            Log.Error(LogGroups.Gameplay, _srcRelicData.GetName() + " has no GrantableRewardData for RelicEffectAddPostBattleReward");
            return;
        }

        // The relic notifies only after rewards have actually been appended.
        relicEffectParams.rewards.AddRange(grantableRewards);

        base.NotifyRelicTriggered(relicEffectParams.relicManager);
    }

}
