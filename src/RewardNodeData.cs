/*
 * Map node that hands out its configured rewards and passes them to the reward screen. Each reward
 * at position i is gathered with a pregenerated id built from this node, the current distance and
 * branch, and i, so saved picks can be matched. Triggering loads the saved reward states at the
 * location, tags them with this node and such an id, applies the crystal amount, and shows the
 * reward screen. The callback runs when that screen completes, or right away if there are no
 * rewards. Tooltip body and visited checks also read these rewards.
 */
using System;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

[CreateAssetMenu(fileName = "RewardNodeData", menuName = "Hades/Rewards/RewardNodeData", order = 2104)]
[Serializable]
public sealed class RewardNodeData : MapNodeData, IRewardGiver
{
	[Space]
	[Header("Reward Node Data")]
	[Tooltip("Override the title, with the title from the first reward.")]
	[SerializeField] private bool OverrideTooltipTitleBody;
	[Tooltip("Override the title with values from the first reward.")]
	[SerializeField] private bool UseFormattedOverrideTooltipTitle;
	[Tooltip("Only specify if we will use the filter. None is the same as everything.")]
	[SerializeField] private ClassData requiredClass;
	[SerializeField] private bool grantImmediately;
	/// <summary>
	/// When above 0, triggering adds this many Hellforged crystals and claims every reward before
	/// the screen opens.
	/// </summary>
	[SerializeField, Range(0, 100)] private int dlcHellforgedCrystalsCost;
	[SerializeField] private List<RewardData> rewards;

	// ==============================--==============================-- //
	public ClassData RequiredClass => requiredClass;

	// ==============================--==============================-- //
	public IEnumerable<RewardData> GetRewards()
	{
		return rewards;
	}

	// ============================== IRewardGiver ============================== //
	public string GetRewardGiverID()
	{
		return GetID();
	}
	
	// ==============================--==============================-- //
	public int DlcHellforgedCrystalsCost => dlcHellforgedCrystalsCost;

	// ==============================--==============================-- //
	public void SetSaveManager(SaveManager saveManager)
	{
		// Only grantable rewards receive the save manager; all others are skipped.
		foreach (var rewardData in rewards)
		{
			if (rewardData is GrantableRewardData rewardDataGrantable)
			{
				rewardDataGrantable.SetSaveManager(saveManager);
			}
		}
	}
	
	// ==============================--==============================-- //
	public override string GetTooltipBody()
	{
		if (OverrideTooltipTitleBody)
		{
			// With the override set but no rewards, an error is logged and the base body is used.
			if (rewards.Count > 0)
			{
				return rewards[0].RewardTitle;
			}
			else
			{
				Log.Error(LogGroups.Gameplay, $"Reward node '{this.name}' doesn't have rewards associated with it for overriding tooltip body.");
			}
		}
		else if (UseFormattedOverrideTooltipTitle && rewards.Count > 0)
		{
			// The localized body is a format string whose {0} is the first reward's RewardValue,
			// which is 0 unless overridden.
			return string.Format(tooltipBodyKey.Localize(), rewards[0].RewardValue);
		}

		return base.GetTooltipBody();
	}

	// ==============================--==============================-- //
	public List<GrantableRewardData> GetGrantableRewards(SaveManager saveManager)
	{
		var resultRewards = new List<GrantableRewardData>();

		for (int i = 0; i < rewards.Count; i++)
		{
			// The index i keeps each reward's id distinct at one node, distance and branch.
			var pregenId = new PregeneratedRewardID(this, saveManager.GetCurrentDistance(), saveManager.GetCurrentBranch(), i);
			rewards[i].GatherGrantableRewards(resultRewards, saveManager, pregenId);
		}

		return resultRewards;
	}

	// ==============================--==============================-- //
	public override bool CanBeTriggered(RewardState.Location location, SaveManager saveManager)
	{
		// rewards are consider triggerable as long as there are rewards on the first connection to this node (not before it, so we can't cheat by going sideways before traveling here)
		return !saveManager.GetRewardsAtDistance(location, unclaimedOnly: true).IsNullOrEmpty();
	}

	public override bool HasBeenVisited(RewardState.Location location, SaveManager saveManager)
	{
		//looks to see if any reward was seen
		if (saveManager.GetRewardsAtDistance(location).Exists(r => r.Seen))
		{
			return true;
		}

		return false;
	}
	
	// ==============================--==============================-- //
	private void HandleDlcCost(SaveManager saveManager)
	{
		// A zero or negative amount and a missing DLC save both leave everything unchanged.
		if (dlcHellforgedCrystalsCost <= 0) return;
		const LansaLix.DLC DHellforged = LansaLix.DLC.Hellforged;
    	var data = saveManager.GetDlcSaveData<HellforgedSaveData>(DHellforged);
		if (data == null) return;
		data.AddCrystals(dlcHellforgedCrystalsCost);
		// Broadcasts the new total so listeners can refresh.
		saveManager.pactCrystalsChangedSignal?.Dispatch(data.GetCrystals());
	}

	// ==============================--==============================-- //
	public override void TriggerNode(RewardState.Location location, SaveManager saveManager, ScreenManager screenManager, Action callback = null)
	{
		base.TriggerNode(location, saveManager, screenManager, callback);

		Log.Verbose(LogGroups.Gameplay, $"Triggering map reward at {location}");

		// These are the saved reward states at the location, not the configured list; this local
		// hides the field of the same name.
		var rewards = saveManager.GetRewardsAtDistance(location);

		HandleDlcCost(saveManager);
		
		if (rewards.Count > 0)
		{
			rewards.ForEach(reward =>
			{
				reward.LoadRewardData(saveManager);
				reward.FromRewardNode = this;
				// IndexOf supplies the reward's position in this saved list as the id index.
				reward.PregenRewardId = new PregeneratedRewardID(this, saveManager.GetCurrentDistance(), saveManager.GetCurrentBranch(), rewards.IndexOf(reward));
				if (dlcHellforgedCrystalsCost > 0)
				{
					// With a crystal amount set, every reward is claimed up front.
					reward.ClaimReward(true);
				}
			});
			screenManager.ShowScreen(ScreenName.Reward,
				screen => { (screen as RewardScreen).Show(rewards, GrantableRewardData.Source.Map, grantImmediately: grantImmediately, rewardLocation: location); });
			// The callback waits for the reward screen to complete.
			screenManager.OnScreenCompleted(ScreenName.Reward, _ => { callback?.Invoke(); });
		}
		else
		{
			// With no rewards, the callback runs at once and no screen opens.
			callback?.Invoke();
		}
	}

	public override bool CanCollectDirectlyFromMap()
	{
		// Nodes that grant immediately can be collected straight from the map.
		return grantImmediately;
	}

	public override void CollectAllPossibleRewardDatas(HashSet<GrantableRewardData> intoSet)
	{
		foreach (var rewardData in rewards)
		{
			rewardData.GatherAllPossibleRewards(intoSet);
		}
	}
}
