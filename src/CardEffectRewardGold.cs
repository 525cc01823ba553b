/*
 * Grants or takes gold when a card effect fires. Setup reads the reward once and decides whether
 * it may be adjusted. TestEffect requires a living tower, and for a loss it also requires the
 * player to hold gold. ApplyEffect shows a notification on the triggering character and then
 * changes the player's gold.
 */
using System.Collections;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

public sealed class CardEffectRewardGold : CardEffectBase
{
	/// <summary>
	/// The raw reward read in Setup; its sign picks the notification key and decides whether
	/// TestEffect checks the player's gold.
	/// </summary>
	private int unmodifiedGoldReward;
	/// <summary>
	/// Set only for positive rewards, so a loss is never passed through the save manager's
	/// adjustment.
	/// </summary>
	private bool canAdjustGoldAmount;

	public override bool CanApplyInPreviewMode => false;

	private string GetNotificationKey()
	{
		if (unmodifiedGoldReward < 0)
		{
			return "HudNotification_TreasureHeroTriggeredNegative";
		}
		return "HudNotification_TreasureHeroTriggered";
	}

	private int GetAdjustedGoldAmount(SaveManager saveManager)
	{
		if (canAdjustGoldAmount && saveManager != null)
		{
			return saveManager.GetAdjustedGoldAmount(unmodifiedGoldReward, true);
		}
		return unmodifiedGoldReward;
	}

	public override void Setup(CardEffectState cardEffectState)
	{
		base.Setup(cardEffectState);
		unmodifiedGoldReward = cardEffectState.GetUnmodifiedIntInRange();
		// For example, a reward of -5 leaves this false, so the hint text shows -5 straight from
		// the raw value.
		canAdjustGoldAmount = unmodifiedGoldReward > 0;
	}

	public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
	{
		bool result = cardEffectParams != null;
		result = result && cardEffectParams.playerManager != null;
		result = result && cardEffectParams.playerManager.GetTowerHP() > 0;
		// A loss is allowed only while a save manager exists and reports more than zero gold.
		if (result && unmodifiedGoldReward < 0)
		{
			result = cardEffectParams.saveManager != null;
			result = result && cardEffectParams.saveManager.GetGold() > 0;
		}
		return result;
	}

	public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
	{
		int goldAmount = GetAdjustedGoldAmount(cardEffectParams.saveManager);
		PlayerManager playerManager = cardEffectParams.playerManager;
		if (playerManager == null)
		{
			Log.Error(LogGroups.Gameplay, "Failed to apply effect CardEffectRewardGold since player manager is not in params.");
			yield break;
		}
		CharacterState characterState = cardEffectParams.cardTriggeredCharacter ?? cardEffectParams.selfTarget;
		if (characterState != null)
		{
			// The notification number is the absolute value of the adjusted amount, and the
			// negative key is chosen instead: a -5 reward shows 5 with the negative text.
			characterState.ShowNotification(GetNotificationKey().Localize(new LocalizedIntegers(Mathf.Abs(goldAmount))));
			characterState.GetCharacterUI().ShowEffectVFX(characterState, cardEffectState.GetAppliedVFX());
		}
		// Gold changes by the unmodified reward, not by the adjusted amount shown in the
		// notification.
		playerManager.AdjustGold(unmodifiedGoldReward, true);
	}

	public override string GetHintText(CardEffectState cardEffectState, CharacterState selfTarget)
	{
		int adjustedGoldAmount = GetAdjustedGoldAmount(cardEffectState.SaveManager);
		return "CardTraitScalingRewardGold_CurrentScaling_CardText".Localize(new LocalizedIntegers(adjustedGoldAmount));
	}
}
