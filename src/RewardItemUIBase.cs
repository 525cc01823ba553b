/*
 * Stores the RewardState for a row and redraws it in the order Set, then Refresh, then
 * RefreshClaimed, then ShowAsClaimed with instantly set to true. Subclasses override Refresh and
 * ShowAsClaimed to do the drawing.
 */
using UnityEngine;

public abstract class RewardItemUIBase : MonoBehaviour, IDataView<RewardState>
{
	public RewardState rewardState { get; private set; }

	public virtual void Clear()
	{
		this.rewardState = null;
		this.gameObject.SetActive(false);
	}

	public virtual void Set(RewardState rewardState, int index)
	{
		// A state with no RewardData is handled like null: the row is cleared.
		if (rewardState?.RewardData == null)
		{
			Clear();
			return;
		}

		this.gameObject.SetActive(true);
		this.rewardState = rewardState;

		Refresh();
	}

	protected virtual void Refresh()
	{
		RefreshClaimed();
	}

	public void RefreshClaimed()
	{
		ShowAsClaimed(rewardState != null && rewardState.Claimed, true);
	}

	public virtual void ShowAsClaimed(bool claimed, bool instantly = false)
	{
	}
}
