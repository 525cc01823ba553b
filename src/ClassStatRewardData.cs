/*
 * Reward that only carries a number for its title: SetAmount stores it and RewardTitle localizes
 * the title key with it. Granting does nothing, not even invoking the callbacks, and no floating
 * reward is shown.
 */
using UnityEngine;

public sealed class ClassStatRewardData : GrantableRewardData
{
    private int _amount;

    public override string RewardTitle
    {
        get
        {
            return _rewardTitleKey.HasTranslation()
                ? _rewardTitleKey.Localize(new LocalizedIntegers(_amount))
                : GetFallbackRewardTitle();
        }
    }

    public override void GrantReward(GrantParams grantParams) { }

    public override FloatingRewardUI.Data GetFloatingReward() { return null; }

    public void SetAmount(int amount)
    {
        _amount = amount;
    }
}
