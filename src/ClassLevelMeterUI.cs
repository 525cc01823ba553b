/*
 * Shows a class's level, XP meter, level icon and next-level unlock preview, and serves as a
 * tooltip provider whose list is rebuilt on every Set. Set reads the level and XP from SaveManager
 * and draws them through ShowXP, or clears the view when there is no class. AddXP tweens the XP
 * counter and calls ShowXP on every update. ShowXP lets BalanceData.ApplyClassXP adjust level and
 * XP through ref before anything is displayed.
 */
using System.Collections.Generic;
using DG.Tweening;
using LansaLix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class ClassLevelMeterUI : GameUISelectable, ITooltipProvider {

	[SerializeField]
	private TMP_Text levelLabel;

	[SerializeField]
	private MeterUI xpMeter;

	[SerializeField]
	private Image levelIcon;

	[SerializeField]
	private TMP_Text nextLevelPreviewLabel;

	[SerializeField]
	private List<Sprite> levelIconSprites;

	[Space]
	[SerializeField]
	[LocalizedTextKey]
	private string maxLevelKey;

	[SerializeField]
	[LocalizedTextKey]
	private string tooltipTitleKey;

	[SerializeField]
	[LocalizedTextKey]
	private string nextLevelPreviewFormatKey;

	[SerializeField]
	[LocalizedTextKey]
	private string informationalTooltipContentKey;

	[SerializeField]
	private bool enableTooltips = true;

	/// <summary>
	/// Filled only by Set, which clears it first, so repeated calls never stack tooltips.
	/// </summary>
	public List<TooltipContent> tooltips { get; } = new List<TooltipContent>();

	public Signal clearTooltipsSignal { get; } = new Signal();

	public bool tooltipsEnabled => this.enableTooltips;

	public TooltipSide tooltipSide => TooltipSide.HorizontalAuto;

	public float tooltipSidePivot => 0.5f;

	public float tooltipDelay => 0f;

	public void Set(ClassData classData, SaveManager saveManager) {
		// Without a class the level is 0, which is also the level passed to the unlock preview
		// lookup.
		int classLevel = ((classData != null) ? saveManager.GetClassLevel(classData.GetID()) : 0);
		if (classData) {
			int classXP = saveManager.GetClassXP(classData.GetID());
			this.ShowXP(classLevel, classXP, saveManager.GetBalanceData());
		} else {
			this.ShowEmpty();
		}
		this.tooltips.Clear();
		if (this.informationalTooltipContentKey.HasTranslation()) {
			this.tooltips.Add(new TooltipContent(this.tooltipTitleKey.Localize(), this.informationalTooltipContentKey.Localize(), TooltipDesigner.TooltipDesignType.Default, null));
		}
		// The preview goes to the dedicated label when one is assigned. Without a label it is
		// added as an extra tooltip, after the informational one if present. An empty or null
		// preview clears the label.
		string unlockPreviewKey = ((classData != null) ? classData.GetLocalizedClassUnlockPreview(classLevel) : null);
		if (!string.IsNullOrEmpty(unlockPreviewKey)) {
			string previewText = string.Format(this.nextLevelPreviewFormatKey.Localize(), unlockPreviewKey.Localize());
			if (this.nextLevelPreviewLabel) {
				this.nextLevelPreviewLabel.SetTextSafe(previewText, true);
				return;
			}
			this.tooltips.Add(new TooltipContent(this.tooltipTitleKey.Localize(), previewText, TooltipDesigner.TooltipDesignType.Default, null));
			return;
		} else {
			this.nextLevelPreviewLabel?.SetTextSafe("", true);
			return;
		}
	}

	public void ToggleMeter(bool showMeter) {
		this.xpMeter.gameObject.SetActive(showMeter);
	}

	public Tween AddXP(int level, int currentXP, int additionalXP, BalanceData balanceData, float duration) {
		int newXp = currentXP + additionalXP;
		SoundManager.PlaySfxTagSignal.Dispatch("LevelTicker");
		// Tweens the XP value linearly from currentXP to currentXP + additionalXP and truncates it
		// to int on each update. For example, 40 + 25 over 1s shows 40, 41 … 65. The level
		// argument stays fixed, and ApplyClassXP in ShowXP is what can turn overflowing XP into a
		// higher level. The ticker sound started above is stopped only in OnComplete. The caller
		// owns the returned tween.
		return DOVirtual.Float((float)currentXP, (float)newXp, duration, delegate(float d) {
			this.ShowXP(level, (int)d, balanceData);
		}).SetEase(Ease.Linear).OnComplete(delegate {
			SoundManager.StopSfxTagSignal.Dispatch("LevelTicker");
			SoundManager.PlaySfxSignal.Dispatch("UI_PointsTickerFinal");
		});
	}

	public void ShowXP(int level, int xp, BalanceData balanceData) {
		balanceData.ApplyClassXP(ref level, ref xp);
		this.levelLabel?.SetTextSafe(level.ToString(), true);
		if (this.levelIcon) {
			int maximumClassLevel = balanceData.GetMaximumClassLevel();
			// The sprite is picked by the share of the maximum level reached, then clamped into
			// the list. With 5 sprites and max level 10, level 4 gives floor(5 × 0.4) = 2, and
			// level 10 gives 5, clamped to 4.
			int spriteIndex = Mathf.FloorToInt((float)this.levelIconSprites.Count * ((float)level / (float)maximumClassLevel));
			this.levelIcon.sprite = this.levelIconSprites[Mathf.Clamp(spriteIndex, 0, this.levelIconSprites.Count - 1)];
		}
		// Below the cap the meter shows xp out of the XP needed for the next level. At the cap it
		// is shown full with the max-level text.
		if (balanceData.HasNextClassLevel(level)) {
			int maxXp = balanceData.GetXPRequiredForNextClassLevel(level);
			this.xpMeter?.ShowValueOutOfTotal(xp, maxXp);
			return;
		} else {
			this.xpMeter?.ShowContent(1f, this.maxLevelKey.Localize());
			return;
		}
	}

	public void ShowEmpty() {
		this.levelLabel?.SetTextSafe("", true);
		if (this.levelIcon) {
			// Needs at least one sprite in levelIconSprites whenever levelIcon is assigned.
			this.levelIcon.sprite = this.levelIconSprites[0];
		}
		this.xpMeter?.ShowContent(0f, "");
	}
}
