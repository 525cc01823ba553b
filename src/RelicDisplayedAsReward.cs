/*
 * Wraps a relic state as a reward that can be displayed but holds no state of its own. It can't be
 * skipped, is always unlocked and needs no player input. SetUpDisplay looks up the relic data by
 * ID in the game data table that matches the stored reward type.
 */
using System;

public class RelicDisplayedAsReward :
	IRewardDisplayable
{
	private RewardType relicRewardType;
	private RelicState relicState;

	public RelicDisplayedAsReward(RelicState relicState, RewardType rewardType)
	{
		this.relicState = relicState;
		relicRewardType = rewardType;
	}

	public bool CanBeSkipped => false;
	public bool CanBeSkippedOverride => false;
	public bool Unlocked => true;
	public bool RewardRequiresPlayerInput => false;
	public string CollectButtonLabelKey => "OK";
	public string CollectSFXCueName => "Draft_Blessing";


	public bool CanGrantWithoutRewardSequence(SaveManager saveManager, GrantableRewardData.Source source)
	{
		// Returns false for every save manager and source.
		return false;
	}

	public int GetGoldForSkipping(BalanceData balanceData) { return 0; }

	public void SetUpDisplay(RewardDetailsUI rewardDetailsUI, SaveManager saveManager)
	{
		string relicID = relicState.GetRelicDataID();
		RelicData relicData = null;
		// Only EnemyRelic, Mutator and Relic have a lookup. Any other reward type leaves relicData
		// null, and that null is passed on to SetCardOrRelic.
		switch (relicRewardType)
		{
			case RewardType.EnemyRelic:
				relicData = saveManager.GetAllGameData().FindEnemySinsData(relicID);
				break;
			case RewardType.Mutator:
				relicData = saveManager.GetAllGameData().FindMutatorData(relicID);
				break;
			case RewardType.Relic:
				relicData = saveManager.GetAllGameData().FindCollectableRelicData(relicID);
				break;
		}

		rewardDetailsUI.SetCardOrRelic(null, relicData, saveManager);
	}

	public FloatingRewardUI.Data GetFloatingReward()
	{
		// The floating reward is always a count of 1, shown with the relic state's icon and typed
		// by the stored reward type.
		return new FloatingRewardUI.Data()
		{
			type = relicRewardType,
			count = 1,
			sprite = relicState.GetIcon()
		};
	}
	
	public void ClaimReward(bool increment = true)
	{
	}

	public void GrantReward(SaveManager saveManager, PlayerManager playerManager, ScreenManager screenManager, Action<GrantResult> rewardGrantedCallback = null, Action interactionCompleteCallback = null, GrantableRewardData.Source source = GrantableRewardData.Source.Map, int cost = 0, bool prepaid = false)
		{
			// The grant callback gets a default GrantResult and runs before the
			// interaction-complete callback. No save data is touched here.
			rewardGrantedCallback?.Invoke(default);
			interactionCompleteCallback?.Invoke();
		}

	public void RefreshStateWhenDisplayed(SaveManager saveManager)
	{
	}
}
