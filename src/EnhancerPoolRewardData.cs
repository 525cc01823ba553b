/*
 * Turns an enhancer pool into enhancer rewards, leaving out the pool IDs of rewards already in
 * excludeList, through the generic pool generators of the base class.
 */
using System.Collections.Generic;
using UnityEngine;

#nullable enable
public sealed class EnhancerPoolRewardData : PoolRewardData
{
  [Space]
  [SerializeField]
  private EnhancerPool relicPool;
  /// <summary>
  /// Reused buffer that is cleared on every gather, so it only holds the IDs from the latest call.
  /// </summary>
  private List<string> excludedIds = new List<string>();

  public override void GatherGrantableRewards(
    ICollection<GrantableRewardData> rewardsList,
    SaveManager saveManager,
    PregeneratedRewardID pregenId,
    ICollection<GrantableRewardData> excludeList = null,
    bool fromReroll = false)
  {
    this.excludedIds.Clear();
    if (excludeList != null)
    {
      foreach (GrantableRewardData exclude in (IEnumerable<GrantableRewardData>) excludeList)
        this.excludedIds.Add(exclude.GetPoolDataID());
    }
    // The enhancer pool is viewed as Pool<EnhancerData> so the generic generator can produce
    // EnhancerRewardData entries.
    this.GenerateGrantableReward<EnhancerData, EnhancerRewardData>((Pool<EnhancerData>) this.relicPool, rewardsList, saveManager, this.excludedIds);
  }

  public override void GatherAllPossibleRewards(ICollection<GrantableRewardData> rewardsList) => this.GenerateAllPossibleRewards<EnhancerData, EnhancerRewardData>((Pool<EnhancerData>) this.relicPool, rewardsList);
}
