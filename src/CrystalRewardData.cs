/*
 * Reward of a fixed number of crystals set in the inspector. When a translation exists, the title
 * localizes the key with plural handling for the amount; otherwise the fallback title is used, and
 * the detail text is the formatted number. Granting passes the amount to PurchaseReward in the
 * Crystals currency and reports it as a string.
 */
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

public sealed class CrystalRewardData : GrantableRewardData
{
    [Header("Crystal Reward Data")]
    [SerializeField] private int _amount;

    public override string RewardTitle
    {
        get
        {
            return _rewardTitleKey.HasTranslation()
                ? _rewardTitleKey.LocalizeWithNumberPlural(_amount)
                : GetFallbackRewardTitle();
        }
    }

    public override string RewardDetail
    {
        get { return LocalizationUtil.FormatNumber(_amount); }
    }

    public override void GrantReward(GrantParams grantParams)
    {
        Log.Verbose(LogGroups.Gameplay, string.Format("Granted crystals reward {0}", _amount));
        grantParams.saveManager.PurchaseReward(this, _amount, MerchantData.Currency.Crystals);
        grantParams.rewardGrantedCallback?.Invoke(new GrantResult(_amount.ToString(), "Crystals"));
        grantParams.interactionCompleteCallback?.Invoke();
    }
}
