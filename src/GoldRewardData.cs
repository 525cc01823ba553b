/*
 * Grants gold. The title, detail and floating display show an amount adjusted through the save
 * manager, while GrantReward passes the raw _amount to AdjustGold along with a true flag.
 */
using LansaLix.Logging;
using System;
using UnityEngine;

#nullable enable
public sealed class GoldRewardData : GrantableRewardData
{
  [Header("Gold Reward Data")]
  [SerializeField]
  private int _amount;

  public override int RewardValue => this.GetAdjustedAmount();

  /// <summary>
  /// The adjusted amount also chooses the plural form of the localized title.
  /// </summary>
  public override string RewardTitle => this._rewardTitleKey.HasTranslation() ? LocalizationUtil.LocalizeWithNumberPlural(this._rewardTitleKey, this.GetAdjustedAmount()) : this.GetFallbackRewardTitle();

  public override string RewardDetail => LocalizationUtil.FormatNumber(this.GetAdjustedAmount());

  public override void GrantReward(GrantableRewardData.GrantParams grantParams)
  {
    Log.Verbose(LogGroups.Gameplay, string.Format("Granted gold reward {0}", (object) this._amount));
    // The log line and the analytics result use the raw _amount, not the adjusted one.
    grantParams.saveManager.AdjustGold(this._amount, true);
    if (grantParams.rewardGrantedCallback != null)
      grantParams.rewardGrantedCallback(new GrantResult(this._amount.ToString(), "Gold"));
    if (grantParams.interactionCompleteCallback == null)
      return;
    grantParams.interactionCompleteCallback();
  }

  public override FloatingRewardUI.Data GetFloatingReward() => new FloatingRewardUI.Data()
  {
    type = RewardType.Gold,
    count = this.GetAdjustedAmount(),
    sprite = this.RewardSprite
  };

  private int GetAdjustedAmount()
  {
    // If SetSaveManager has not been called, the raw amount is shown and an error is logged.
    if (!((UnityEngine.Object) this.saveManager != (UnityEngine.Object) null))
    {
      Log.Error(LogGroups.Gameplay, "Gold reward missing reference to save manager (not initialized), title may be wrong.");
      return this._amount;
    }
    return this.saveManager.GetAdjustedGoldAmount(this._amount, true);
  }
}
