/*
 * Shows one row of a reward list. The base Set stores the RewardState and calls Refresh, which
 * this class extends to fill the icon, labels, trial marker and tooltip list. ShowAsClaimed tints
 * the icon and disables the claim controls. The row also serves its own tooltips and can report
 * its screen position to the reward state.
 */
using System.Collections.Generic;
using DG.Tweening;
using LansaLix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RewardItemUI : RewardItemUIBase, ITooltipProvider
{
	[SerializeField]
	protected Image rewardIcon;
	[SerializeField]
	protected TMP_Text rewardTitleLabel;
	[SerializeField]
	protected TMP_Text rewardQuantityLabel;
	[SerializeField]
	protected GameObject trialMarker;
	[SerializeField]
	protected Button claimButton;
	[SerializeField]
	protected GameObject claimIndicator;
	[SerializeField]
	protected Color claimedIconTint;
    /// <summary>
    /// Looked up lazily and cached on the first call to SetFloatingRewardPosition.
    /// </summary>
    private Canvas canvas;

	public const float CLAIMED_TRANSITION_TIME = 0.5f;

	public List<TooltipContent> tooltips { get; } = new List<TooltipContent>();
	public Signal clearTooltipsSignal { get; } = new Signal();
	/// <summary>
	/// Tooltips show only after Refresh has added content, and only while the reward is unclaimed.
	/// </summary>
	public bool tooltipsEnabled => tooltips.Count > 0 && rewardState != null && !rewardState.Claimed;
	public TooltipSide tooltipSide => TooltipSide.Top;
	public float tooltipSidePivot => 0.5f;
	public float tooltipDelay => 0;

	void OnDestroy()
	{
		this.rewardIcon.DOKill();
	}

	protected override void Refresh()
	{
		base.Refresh();

		if (rewardState?.RewardData == null)
		{
			return;
		}

		if (rewardIcon)
		{
			rewardIcon.sprite = rewardState.RewardData.RewardSprite;
			rewardIcon.gameObject.SetActive(rewardIcon.sprite != null);
		}
		rewardTitleLabel?.SetTextSafe(rewardState.RewardData.RewardTitle);
		rewardQuantityLabel?.SetTextSafe(rewardState.RewardData.RewardDetail);
		trialMarker.SetActive(rewardState.FromTrial);

		// Rebuilt on each refresh. An entry is added when either the title or the description is
		// non-empty.
		tooltips.Clear();
		if (!string.IsNullOrEmpty(rewardState.RewardData.RewardTitle) || !string.IsNullOrEmpty(rewardState.RewardData.RewardDescription))
		{
			tooltips.Add(new TooltipContent(rewardState.RewardData.RewardTitle, rewardState.RewardData.RewardDescription));
		}
	}

    /// <summary>
    /// Refresh reaches this through RefreshClaimed with instantly set to true. Other callers get a
    /// 0.5s color fade instead.
    /// </summary>
    public override void ShowAsClaimed(bool claimed, bool instantly = false)
    {
        base.ShowAsClaimed(claimed, instantly);

        if (rewardIcon)
        {
            var tintColor = claimed ? claimedIconTint : Color.white;

            if (instantly)
            {
                this.rewardIcon.color = tintColor;
            }
            else
            {
                this.rewardIcon.DOColor(tintColor, CLAIMED_TRANSITION_TIME);
            }
        }

        if (claimIndicator)
        {
            claimIndicator.gameObject.SetActive(claimed);
        }

        if (claimButton)
        {
            claimButton.interactable = !claimed;
        }

        if (rewardQuantityLabel)
        {
            rewardQuantityLabel.enabled = !claimed;
        }
    }


    /// <summary>
    /// Converts the row's world position to screen space when the canvas has a camera. Otherwise
    /// transform.position is passed on as is.
    /// </summary>
    public void SetFloatingRewardPosition()
	{
        if (canvas == null)
            canvas = GetComponentInParent<Canvas>();
        var selfPos = transform.position;
        if (canvas?.worldCamera != null)
        {
            selfPos = canvas.worldCamera.WorldToScreenPoint(selfPos);
        }
        this.rewardState?.SetFloatingRewardScreenPos(selfPos);
	}

	/// <summary>
	/// Replaces the sprite only for draft rewards, and only for the main and sub class types. The
	/// next Refresh restores RewardSprite.
	/// </summary>
	public void TryOverrideDraftIcon(Sprite mainClassIcon, Sprite subClassIcon)
	{
		if (rewardIcon && rewardState?.RewardData is DraftRewardData drd)
		{
			if (drd.ClassType == RunState.ClassType.MainClass)
				rewardIcon.sprite = mainClassIcon;
			else if (drd.ClassType == RunState.ClassType.SubClass)
				rewardIcon.sprite = subClassIcon;
		}
	}

}
