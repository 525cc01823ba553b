/*
 * Shows a relic reward and tints its icon once claimed. Relic data comes either from the reward
 * state in Refresh or directly through Set. Both paths go through SetRelic, which hides the info
 * view when there is no relic.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public sealed class RelicRewardItemUI : RewardItemUIBase, IDataView<RelicData>
{
	[SerializeField]
	public RelicInfoUI relicInfoUI;
	[SerializeField]
	public Image relicIcon;
	[SerializeField]
	private Color claimedIconTint;
	
	private void OnDestroy()
	{
		// Stops any colour tween on the icon when the object is destroyed.
		relicIcon.DOKill();
	}

	protected override void Refresh()
	{
		base.Refresh();
		// Like the card view, a missing or non-relic reward hides the relic view.
		RelicData relicData = (rewardState?.RewardData as RelicRewardData)?.GetRelicData();
		SetRelic(relicData);
	}

	public void Set(RelicData data, int index)
	{
		if (data == null)
		{
			Clear();
			return;
		}
        
		gameObject.SetActive(true);
		SetRelic(data);
		// Set always starts the item unclaimed, with a white icon applied at once.
		ShowAsClaimed(false, true);
	}
	
	public void SetStatusEffectManager(StatusEffectManager statusEffectManager)
	{
		relicInfoUI?.SetStatusEffectManager(statusEffectManager);
	}
	
	public override void ShowAsClaimed(bool claimed, bool instantly = false)
	{
		base.ShowAsClaimed(claimed, instantly);
		// White leaves the sprite's colours as they are, since an Image colour multiplies them;
		// claimedIconTint darkens or recolours the icon.
		Color iconColor = ((claimed) ? claimedIconTint : Color.white); 
		if (instantly)
		{
			relicIcon.color = iconColor;
		}
		else
		{
			// Without instantly, the icon blends to the new colour over half a second.
			relicIcon.DOColor(iconColor, 0.5f);
		}
	}
	
	private void SetRelic(RelicData relicData)
	{
		relicInfoUI.gameObject.SetActive(relicData != null);
		if (relicData != null)
		{
			relicInfoUI.Set(relicData);
		}
	}
}
