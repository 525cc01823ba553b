/*
 * Base for reward assets, holding the shared display, audio and price settings. The displayed
 * title, description key and sprite each prefer the serialized value and fall back to virtual
 * hooks that return null unless a subclass overrides them. Subclasses must supply how grantable
 * rewards are gathered, while prices and pregeneration are optional overrides.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.AddressableAssets;

public abstract class RewardData : GameData
{
	[Header("Reward Data")]
	[SerializeField] protected Sprite _rewardSprite;
	[SerializeField] [LocalizedTextKey(false)] protected string _rewardTitleKey;
	[SerializeField] [LocalizedTextKey(false)] protected string _rewardDescriptionKey;
	[SerializeField] protected string _collectSFXCueName;
	[SerializeField] protected int[] costs;
	[SerializeField] protected int crystals;
	[SerializeField] protected bool _showRewardFlowInEvent;
	[SerializeField] public bool ShowRewardAnimationInEvent;
	[SerializeField] protected bool _showCancelOverride;

	public abstract void GatherGrantableRewards(ICollection<GrantableRewardData> rewardsList, SaveManager saveManager, PregeneratedRewardID pregenId,
		ICollection<GrantableRewardData> excludeList = null, bool fromReroll = false);

	// Gather all possible GrantableRewardDatas that could be granted by this reward.
	public abstract void GatherAllPossibleRewards(ICollection<GrantableRewardData> rewardsList);

	public virtual int RewardValue => 0;

	/// <summary>
	/// Uses the localized title when the key has a translation, else the subclass fallback, which
	/// is null by default.
	/// </summary>
	public virtual string RewardTitle => _rewardTitleKey.HasTranslation() ? _rewardTitleKey.Localize() : GetFallbackRewardTitle();

	/// <summary>
	/// Null when neither key is available, since Localize is then skipped.
	/// </summary>
	public virtual string RewardDescription => RewardDescriptionKey?.Localize();

	/// <summary>
	/// Returns the key itself, not its text; RewardDescription localizes it.
	/// </summary>
	public string RewardDescriptionKey => _rewardDescriptionKey.HasTranslation() ? _rewardDescriptionKey : GetFallbackRewardDescriptionKey();

	public virtual string RewardDetail => null;

	public string CollectSFXCueName => _collectSFXCueName;

	public Sprite RewardSprite
	{
		get
		{
			if (_rewardSprite != null)
			{
				return _rewardSprite;
			}
			// With no serialized sprite, the subclass hook decides.
			return GetFallbackRewardSprite();
		}
	}

	public virtual int[] Costs => costs;

	public virtual int Crystals => crystals;

	public bool ShowRewardFlowInEvent => _showRewardFlowInEvent;

	// For external asset loading
	public string GetAssetKey()
	{
		// The asset's object name serves as the key.
		return name;
	}

	// ============================== Prepayment ============================== //
	public virtual void PregenerateRelicRewards(IRewardGiver giver, RewardState.Location location, SaveManager saveManager, bool fromReroll = false)
	{
	}

	// ============================== Helper Methods ============================== //
	public virtual string GetFallbackRewardTitle()
	{
		return null;
	}

	public virtual Sprite GetFallbackRewardSprite()
	{
		return null;
	}

	public virtual string GetFallbackRewardDescriptionKey()
	{
		return null;
	}
}
