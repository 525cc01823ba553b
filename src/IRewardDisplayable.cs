/*
 * Describes a reward that can be displayed. It covers skip rules and the gold paid for skipping,
 * whether player input is needed, the collect label key and sound cue, and display setup. It also
 * covers claiming and granting the reward. GrantReward takes optional granted and
 * interaction-complete callbacks, plus a source, cost and prepaid flag that default to Map, 0 and
 * false.
 */
using UnityEngine;
using System;

public interface IRewardDisplayable
{
    bool CanBeSkipped { get; }
    bool CanBeSkippedOverride { get; } // Rewards that would need to be unlocked before being skipped can use this to override the normal unlock check.

    bool RewardRequiresPlayerInput { get; }
    string CollectButtonLabelKey { get; }

    bool Unlocked { get; }

    string CollectSFXCueName { get; }

    int GetGoldForSkipping(BalanceData balanceData);
    bool CanGrantWithoutRewardSequence(SaveManager saveManager, GrantableRewardData.Source source);
    void RefreshStateWhenDisplayed(SaveManager saveManager);
    void SetUpDisplay(RewardDetailsUI rewardDetailsUI, SaveManager saveManager);
    void ClaimReward(bool increment = true);
    void GrantReward(SaveManager saveManager, PlayerManager playerManager, ScreenManager screenManager, Action<GrantResult> rewardGrantedCallback = null, Action interactionCompleteCallback = null, GrantableRewardData.Source source = GrantableRewardData.Source.Map, int cost = 0, bool prepaid = false);
    FloatingRewardUI.Data GetFloatingReward();
}
