/*
 * Tracks one merchant good's purchase state on top of RewardState: how many times it was bought,
 * its price after relic effects, and how it seeds the rewards random stream. The constructor
 * copies costs and crystals from the reward data, so price escalation reads its own costs array as
 * numPurchases grows. ClaimReward bumps the purchase count before deciding whether to run the base
 * claim check, which sets claimed from the remaining uses.
 */
using UnityEngine;
using System;

[Serializable]
public class MerchantGoodState : RewardState 
{
	[SerializeField]
	private int numPurchases;
	[SerializeField]
    private bool isClaimable;
	[SerializeField]
	private int rngSeed;
	[SerializeField]
	private int numRngOffers;
	[SerializeField]
	private int[] costs;
	[SerializeField]
	private int crystals;
	[SerializeField]
	private bool isService;

	public MerchantGoodState (GrantableRewardData data, SaveManager saveManager, bool oncePerVisit) : base(data, saveManager)
	{
		costs = RewardData.Costs;
		crystals = RewardData.Crystals;
		numPurchases = 0;
		isClaimable = oncePerVisit;
		unlocked = true;
		isService = data.IsSerivceMerchantReward;
	}

    public int NumPurchases => numPurchases;

    public bool IsService => isService;

    public int Cost 
	{
		get 
        {
            if (costs == null || costs.Length == 0)
			    return 0;

            // Price escalates per purchase and then holds at the last entry: with costs {50, 75}
            // and 3 purchases the index is min(3, 1) = 1, giving 75.
            int costEntryIndex = Mathf.Min(numPurchases, costs.Length - 1);
            int cost = costs[costEntryIndex];
            float relicPriceMultiplier = 1.0f;
            foreach (var relic in RewardData.saveManager.GetAllRelics())
            {
                foreach (var relicEffect in relic.GetEffects())
                {
                    // A relic applies when its RewardType is null, matches this reward's type
                    // exactly, or is a base class of it; multipliers stack, so two 0.5 relics give
                    // 0.25.
                    if(relicEffect is IMerchantRelicEffect merchantRelicEffect)
                        if ((merchantRelicEffect.RewardType == null || RewardData.GetType() == merchantRelicEffect.RewardType)
                            || RewardData.GetType().IsSubclassOf(merchantRelicEffect.RewardType)) //Need to handle this in case we access a derived class from a more generic relic
                            relicPriceMultiplier *= merchantRelicEffect.CostMultiplier;
                }
            }

            cost = Mathf.Max(0, Mathf.CeilToInt(cost * relicPriceMultiplier));

            // Rounds to the nearest multiple of 5: 75 × 0.9 = 67.5, ceiled to 68, 68 / 5 = 13.6
            // rounds to 14, so the price is 70.
            return (int)Math.Round(cost / 5f) * 5; // force prices to be multiples of 5.
        }
    }

    public int Crystals => crystals;

    public bool CanPurchase(SaveManager saveManager)
	{
		return RewardData != null && RewardData.WillHaveEffect(saveManager);
	}

    public override void ClaimReward(bool increment = true)
    {
        if (increment) 
        {
            ++numPurchases;
        }

        // Non-service relic goods reach the base claim check even when the good was not created as
        // once-per-visit.
        if(isClaimable || (RewardData is RelicRewardData && !(RewardData as RelicRewardData).IsSerivceMerchantReward))
            base.ClaimReward(increment: true);
    }

    public int IncrNumRngOffers (int seed) 
	{
		// Counts consecutive calls with the same seed and restarts at 1 on a new one; seeds 7, 7,
		// 9 return 1, 2, 1.
		numRngOffers = (rngSeed == seed) ? numRngOffers + 1 : 1;
		rngSeed = seed;
		return numRngOffers;
	}

    protected override void ResetRNGBeforeGrantingReward(GrantableRewardData.Source source)
    {
        // Seeds the rewards stream from an offset RandomManager hands out for this good, in place
        // of the base hash of id and source.
        RandomManager.ResetRng(RngId.Rewards, RandomManager.IncrMerchantGoodOffset(this));
    }
}
