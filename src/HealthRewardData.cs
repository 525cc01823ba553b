/*
 * Heals the tower by a fixed amount, or up to max HP when the amount is negative, and can also add
 * crystals when a DLC is enabled for the run. It cannot be granted while relic-modified rules
 * disable tower healing. WillHaveEffect reports whether the tower is below max HP.
 */
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

#nullable enable
public sealed class HealthRewardData : GrantableRewardData
{
  [Header("Health Reward Data")]
  [SerializeField]
  [Tooltip("Amount of health to restore. Use -1 for a full heal.")]
  private int _amount;
  /// <summary>
  /// The amount used in the latest grant, shown by the floating display.
  /// </summary>
  private int actualAmount;

  public override string RewardDescription => string.IsNullOrEmpty(this.RewardDescriptionKey) ? (string) null : this.RewardDescriptionKey.Localize((ILocalizationParameterContext) new LocalizedInteger(this._amount));

  /// <summary>
  /// A full heal (-1) or a zero amount shows no detail number.
  /// </summary>
  public override string RewardDetail => this._amount <= 0 ? (string) null : LocalizationUtil.FormatNumber(this._amount);

  public override string NoEffectDescription => "HealthReward_NoEffectDescription".Localize();

  public override bool CanBeGranted(SaveManager saveManager) => !saveManager.GetRelicModifiedRules().GetTowerHealingDisabled();

  public override void GrantReward(GrantableRewardData.GrantParams grantParams)
  {
    // Any negative amount gives a full heal, not only -1. Example: _amount -1 with the tower at 30
    // of 50 heals 20.
    this.actualAmount = this._amount >= 0 ? this._amount : this.saveManager.GetMaxTowerHP() - this.saveManager.GetTowerHP();
    Log.Verbose(LogGroups.Gameplay, string.Format("Granted health reward {0}", (object) this.actualAmount));
    // Crystals, an inherited value, are added only when positive and only when that DLC is enabled
    // for the current run.
    if (this.crystals > 0 && this.saveManager.IsDlcEnabledForCurrentRun(DLC.Hellforged))
    {
      if (this.saveManager.GetDlcSaveData<HellforgedSaveData>(DLC.Hellforged) is HellforgedSaveData dlcSaveData)
      {
        dlcSaveData.AddCrystals(this.crystals);
        this.saveManager.pactCrystalsChangedSignal?.Dispatch(dlcSaveData.GetCrystals());
      }
    }
    grantParams.playerManager.AdjustTowerHP(this.actualAmount);
    if (grantParams.rewardGrantedCallback != null)
      grantParams.rewardGrantedCallback(new GrantResult(this._amount.ToString(), "Health"));
    if (grantParams.interactionCompleteCallback == null)
      return;
    grantParams.interactionCompleteCallback();
  }

  public override bool WillHaveEffect(SaveManager saveManager) => saveManager.GetTowerHP() < saveManager.GetMaxTowerHP();

  public override FloatingRewardUI.Data GetFloatingReward() => new FloatingRewardUI.Data()
  {
    type = RewardType.Health,
    count = this.actualAmount > 0 ? this.actualAmount : this._amount,
    sprite = this.RewardSprite
  };
}
