/*
 * Draws one banner for a pair of main and sub class, with a covenant level stored for each of two
 * champions. A value of -1 means locked, 0 means won with no covenant, and 25 or more shows
 * victory crowns. Set builds the tooltip and calls RefreshCovenantLevels, which sets colors, the
 * shown level, the crowns and the sheen animation from the highest of the stored levels. To
 * animate a new result, call TrySetChangeData first: it shows the old value.
 * AnimateChangeCoroutine then swaps in the new value partway through its scale tweens.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SubclanVictoryItem : MonoBehaviour, IDataView<SubclanVictoryItem.Data>, IDataViewBase
{
	public class Data
	{
		public ClassData mainClassData;

		public ClassData subClassData;

		public List<int> covenantLevels;

		public Data()
		{
		}

		/// <summary>
		/// Reads the win level from the save for champion index 0 and 1, so the list always has two
		/// entries.
		/// </summary>
		public Data(ClassData mainClassData, ClassData subClassData, MetagameSaveData metagameSave)
		{
			this.mainClassData = mainClassData;
			this.subClassData = subClassData;
			covenantLevels = new List<int>
			{
				metagameSave.GetClassCombinationWinAscensionLevel(mainClassData.GetID(), subClassData.GetID(), 0),
				metagameSave.GetClassCombinationWinAscensionLevel(mainClassData.GetID(), subClassData.GetID(), 1)
			};
		}
	}

	/// <summary>
	/// An entry of the sheen list: the Animator state to play once the covenant level reaches
	/// minLevel.
	/// </summary>
	[Serializable]
	private struct BannerSheenAnimationLevelCutoffs
	{
		public string animationName;

		public int minLevel;
	}

	[SerializeField]
	private Transform flagRoot;

	[SerializeField]
	private Animator bannerSheen;

	[SerializeField]
	private Image mainBackground;

	[SerializeField]
	private Image subBackground;

	[SerializeField]
	private Image mainIcon;

	[SerializeField]
	private Image subIcon;

	[SerializeField]
	private List<GameObjectSwapper> maxVictoryCrowns;

	[Space]
	[SerializeField]
	private CanvasGroup covenantLevelRoot;

	[SerializeField]
	private Image covenantIcon;

	[SerializeField]
	private TMP_Text covenantLevelLabel;

	[SerializeField]
	private bool hideCovenantWhenShowingCrowns;

	[SerializeField]
	private TooltipProviderComponent tooltipProvider;

	[Header("Locked banner colors")]
	[SerializeField]
	private Color lockedBackgroundColor;

	[SerializeField]
	private Color lockedSubBackgroundColor;

	[SerializeField]
	private Color lockedIconColor;

	[Header("Text colors")]
	[SerializeField]
	private Color defaultTextColor;

	[SerializeField]
	private Color lockedTextColor;

	[Header("Banner sheen animation")]
	[SerializeField]
	private List<BannerSheenAnimationLevelCutoffs> bannerSheenAnimations;

	[Header("Tooltip content")]
	[SerializeField]
	[LocalizedTextKey(false)]
	private string tooltipTitleFormat;

	[SerializeField]
	[LocalizedTextKey(false)]
	private string lockedTooltipTitleFormat;

	[SerializeField]
	[LocalizedTextKey(false)]
	private string covenantRankFormat;

	private StringBuilder tooltipStringBuilder = new StringBuilder();

	/// <summary>
	/// The pending change from TrySetChangeData; AnimateChangeCoroutine does nothing while it is
	/// null.
	/// </summary>
	private ChecklistChangeData changeData;

	/// <summary>
	/// The sheen state to play, kept so OnEnable can start it if it was chosen while the object was
	/// inactive.
	/// </summary>
	private string targetBannerAnim;

	private List<int> currentCovenantLevels = new List<int>();

	public Data data { get; private set; }

	private void OnEnable()
	{
		TryPlayBannerAnim();
	}

	public void Set(Data data, int index)
	{
		if (data == null)
		{
			Clear();
			return;
		}
		base.gameObject.SetActive(true);
		this.data = data;
		mainIcon.sprite = data.mainClassData.GetIconSilhouette();
		subIcon.sprite = data.subClassData.GetIconSilhouette();
		// This shares the same list as data.covenantLevels, so per-champion writes during a change
		// animation also change the data's levels.
		currentCovenantLevels = data.covenantLevels;
		RefreshCovenantLevels();
		if ((bool)tooltipProvider)
		{
			// The banner counts as locked only when every champion's level is -1.
			bool locked = data.covenantLevels.Max() == -1;
			string message = string.Format((locked ? lockedTooltipTitleFormat : tooltipTitleFormat).Localize(), data.mainClassData.GetTitle(), data.subClassData.GetTitle());
			if (!locked)
			{
				tooltipStringBuilder.Clear();
				// Only champions with a level above 0 get a line. For example, levels {3, 0} give
				// a single line for champion 0 with rank 3.
				for (int i = 0; i < data.covenantLevels.Count; i++)
				{
					if (data.covenantLevels[i] > 0)
					{
						tooltipStringBuilder.AppendFormat("TextFormat_Colon".Localize(), data.mainClassData.GetChampionData(i)?.championCardData?.GetName(), string.Format(covenantRankFormat.Localize(), data.covenantLevels[i]));
						tooltipStringBuilder.AppendLine();
					}
				}
				tooltipProvider.SetTooltipLocalized(message, tooltipStringBuilder.ToString(), TooltipDesigner.TooltipDesignType.DefaultWide);
			}
			else
			{
				// A locked banner has no tooltip title; its formatted text becomes the body.
				tooltipProvider.SetTooltipLocalized(null, message, TooltipDesigner.TooltipDesignType.DefaultWide);
			}
		}
		// Setting new data drops any pending change, so an animation started afterwards does
		// nothing.
		changeData = null;
	}

	private void SetCovenantLevelForChampion(int value, int championIndex)
	{
		currentCovenantLevels[championIndex] = value;
		RefreshCovenantLevels();
	}

	/// <summary>
	/// Everything is driven by the highest level across champions. For example, levels {-1, 12}
	/// show 12 in the default text color, while {0, -1} show 0 in the locked text color.
	/// </summary>
	private void RefreshCovenantLevels()
	{
		int maxLevel = currentCovenantLevels.Max();
		bool locked = maxLevel == -1;
		mainBackground.color = (locked ? lockedBackgroundColor : data.mainClassData.GetUIColorDark());
		subBackground.color = (locked ? lockedSubBackgroundColor : data.subClassData.GetUIColorDark());
		mainIcon.color = (locked ? lockedIconColor : data.mainClassData.GetUIColor());
		subIcon.color = (locked ? lockedIconColor : data.subClassData.GetUIColor());
		covenantIcon.enabled = !locked;
		covenantLevelLabel.enabled = !locked;
		if (!locked)
		{
			Color color = ((maxLevel == 0) ? lockedTextColor : defaultTextColor);
			covenantIcon.color = color;
			covenantLevelLabel.color = color;
			// The label never shows more than 25, even when a stored level is higher.
			int displayedLevel = Mathf.Min(maxLevel, 25);
			TextMeshProHelper.SetTextSafe(covenantLevelLabel, displayedLevel.FormatNumber());
		}
		SetUpBannerOutline(maxLevel);
		bool showCrowns = maxLevel >= 25;
		for (int i = 0; i < maxVictoryCrowns.Count; i++)
		{
			maxVictoryCrowns[i].gameObject.SetActive(showCrowns);
			if (showCrowns)
			{
				// With crowns shown, each crown takes its alternate state when its own champion
				// reached 25.
				maxVictoryCrowns[i].SetAlternativeState(ShowingMaxLevelVictory(i));
			}
		}
		// When the inspector flag is set, the crowns replace the covenant icon and label.
		if (showCrowns && hideCovenantWhenShowingCrowns)
		{
			covenantIcon.enabled = false;
			covenantLevelLabel.enabled = false;
		}
	}

	public void Clear()
	{
		base.gameObject.SetActive(false);
	}

	public bool ShowingMaxLevelVictory(int championIndex)
	{
		return currentCovenantLevels.GetValueOrDefault(championIndex) >= 25;
	}

	private void SetUpBannerOutline(int covenantLevel)
	{
		// The first entry in list order whose minLevel is reached wins, so the entries' order
		// decides which animation plays. If none match, the sheen object is hidden.
		foreach (BannerSheenAnimationLevelCutoffs bannerSheenAnimation in bannerSheenAnimations)
		{
			if (covenantLevel >= bannerSheenAnimation.minLevel)
			{
				bannerSheen.gameObject.SetActive(true);
				targetBannerAnim = bannerSheenAnimation.animationName;
				TryPlayBannerAnim();
				return;
			}
		}
		targetBannerAnim = null;
		bannerSheen.gameObject.SetActive(false);
	}

	private void TryPlayBannerAnim()
	{
		// Playing is skipped while the sheen is inactive in the hierarchy; OnEnable retries it.
		if (bannerSheen.gameObject.activeInHierarchy && targetBannerAnim != null)
		{
			bannerSheen.Play(targetBannerAnim, 0);
		}
	}

	public bool TrySetChangeData(ChecklistChangeData changeData)
	{
		// The change applies only when both class IDs match this banner. Its level field is used
		// as the champion index, and the old value is shown until the animation swaps in the new
		// one.
		if (changeData.mainClassId == data.mainClassData.GetID() && changeData.subClassId == data.subClassData.GetID())
		{
			this.changeData = changeData;
			SetCovenantLevelForChampion(changeData.oldValue, changeData.level);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Both halves of the flag tween use half of changeAnimationDuration: a duration of 1 gives 0.5
	/// up to scale 1.1 and 0.5 back down to 1. Going from locked fades the covenant level in over
	/// the full duration. Otherwise the covenant level shrinks to 0.25 and pops back, and the new
	/// value appears at the midpoint.
	/// </summary>
	public IEnumerator AnimateChangeCoroutine(BalanceData.ChecklistChangeAnimationTiming timing, Action<Vector3> changeAppliedCallback)
	{
		if (changeData == null)
		{
			yield break;
		}
		bool fromLocked = changeData.oldValue == -1;
		float halfDuration = timing.changeAnimationDuration / 2f;
		if (fromLocked)
		{
			covenantLevelRoot.alpha = 0f;
			covenantLevelRoot.DOFade(1f, halfDuration * 2f);
		}
		else
		{
			covenantLevelRoot.transform.DOScale(0.25f, halfDuration);
		}
		yield return flagRoot.DOScale(1.1f, halfDuration).SetEase(Ease.InOutQuad).WaitForCompletion();
		SetCovenantLevelForChampion(changeData.newValue, changeData.level);
		// The callback gets the banner's position when the banner was locked before, and otherwise
		// the covenant level's position, while the new value is on screen.
		changeAppliedCallback(fromLocked ? base.transform.position : covenantLevelRoot.transform.position);
		if (!fromLocked)
		{
			covenantLevelRoot.transform.DOScale(1f, halfDuration).SetEase(Ease.OutBack);
		}
		yield return flagRoot.DOScale(1f, halfDuration).SetEase(Ease.OutBack).WaitForCompletion();
		yield return CoreUtil.WaitForSecondsOrBreak(timing.changeAnimationSpacing);
	}
}
