/*
 * Grants an enhancer through the relic reward flow. The enhancer sits in its own serialized field
 * and is returned as the relic data, so the inherited relic logic works on it. It is restored from
 * saved state through its ID. Granting adds it to the save and spends one use of the linked reward
 * state.
 */
using System;
using UnityEngine;

#nullable enable
public sealed class EnhancerRewardData : RelicRewardData
{
  [Header("Enhancer Reward Data - IGNORE THE ABOVE RELIC REWARD DATA")]
  [SerializeField]
  private EnhancerData _enhancerData;
  /// <summary>
  /// Only the ID is kept for reloading; SetIdFromData fills it and LoadFromFile resolves it back to
  /// data.
  /// </summary>
  [SerializeField]
  [HideInInspector]
  private string _enhancerDataId;

  public override RelicData GetRelicData() => (RelicData) this._enhancerData;

  /// <summary>
  /// Enhancers that limit the cards shown in the upgrade screen become drafts; all others keep the
  /// relic reward's interaction type.
  /// </summary>
  public override GrantableRewardData.InteractionType interactionType => this._enhancerData.LimitCardsShownInUpgradeScreen ? GrantableRewardData.InteractionType.Draft : base.interactionType;

  public override bool IsCompendiumAccesible => false;

  public override int NumUses => 1;

  /// <summary>
  /// Service merchant rewards price from the inherited costs array instead of the base cost logic.
  /// </summary>
  public override int[] Costs => this.IsSerivceMerchantReward ? this.costs : base.Costs;

  /// <summary>
  /// Because of the as-cast, a pool item that is not an EnhancerData leaves the field null.
  /// </summary>
  public override void SetDataFromPool<T>(T poolData, Sprite poolSprite) => this._enhancerData = (object) poolData as EnhancerData;

  public override bool LoadFromFile(AllGameData allGameData, SaveManager saveManager)
  {
    this._enhancerData = allGameData.FindEnhancerData(this._enhancerDataId);
    // Returns false when the stored ID matches no enhancer.
    return (UnityEngine.Object) this._enhancerData != (UnityEngine.Object) null;
  }

  public override void SetIdFromData() => this._enhancerDataId = this._enhancerData.GetID();

  public override RewardType DraftCostType => RewardType.Enhancer;

  public override bool CanBeGranted(SaveManager saveManager) => true;

  protected override void OnDeckScreenCardChosen(
    GrantableRewardData.GrantParams grantParams,
    GrantableRewardData.ScreenSetupConfirmationDelegate screenSetupConfirmation,
    RelicData relicData,
    GrantResult returnGrantedResult)
  {
    // One use is spent first, then the enhancer is added and the screen is confirmed, and the
    // reward is claimed last; without a reward state, only the add and the confirmation happen.
    if (grantParams.correspondingReward != null)
      grantParams.correspondingReward.RemainingUses -= 1;
    grantParams.saveManager.AddEnhancer(relicData);
    screenSetupConfirmation(returnGrantedResult);
    if (grantParams.correspondingReward == null)
      return;
    grantParams.correspondingReward.ClaimReward(false);
  }

  protected override void OnGrantRewardNoDeckScreen(
    GrantableRewardData.GrantParams grantParams,
    RelicData relicData)
  {
    // One use is spent here too, so the granted callback claims the reward.
    if (grantParams.correspondingReward != null)
      grantParams.correspondingReward.RemainingUses -= 1;
    grantParams.saveManager.AddEnhancer(relicData);
    if (grantParams.rewardGrantedCallback != null)
      grantParams.rewardGrantedCallback(new GrantResult(this.GetRelicData().GetAssetKey(), "Enhancer"));
    if (grantParams.interactionCompleteCallback == null)
      return;
    grantParams.interactionCompleteCallback();
  }

  public override FloatingRewardUI.Data GetFloatingReward() => (FloatingRewardUI.Data) null;

  public override void MarkDiscoveredWhenVisible(MetagameSaveData metagameSave)
  {
  }

  public void SetEnhancerData(EnhancerData enhancerData) => this._enhancerData = enhancerData;

  /// <summary>
  /// Casts the relic data back to EnhancerData, so _enhancerData must already be set.
  /// </summary>
  public CollectableRarity GetRarity() => ((EnhancerData) this.GetRelicData()).GetRarity();
}
