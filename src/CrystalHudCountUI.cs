/*
 * Shows the player's crystal total from the Hellforged DLC save data as a HUD counter, either as a
 * bare number or as a count out of 100. It also picks an icon sprite and a threat tooltip by
 * comparing the count to the threat thresholds for the current distance. Refresh reads the save,
 * decides visibility, stores the save manager and the raw flag, then calls ShowCount. ChangeCount
 * goes back through Refresh with the stored save manager, so SetSaveManager or Refresh must run
 * first. ShowCount swaps the sprite, reapplies visibility and rebuilds the tooltip.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class CrystalHudCountUI : HudCountUI
{
	/// <summary>
	/// Denominator shown by the non-raw label format.
	/// </summary>
	private const int NumRequiredCrystals = 100;

	[SerializeField]
	private TooltipProviderComponent tooltipProvider;

	[SerializeField]
	[LocalizedTextKey]
	private string tooltipTitleKey;

	[SerializeField]
	[LocalizedTextKey]
	private string tooltipBodyFormatKey;

	[SerializeField]
	[LocalizedTextKey]
	private string threatLevelTooltipTitleKey;

	[SerializeField]
	[LocalizedTextKey]
	private string threatLevelTooltipBodyKey;

	[SerializeField]
	[LocalizedTextKey]
	private string threatNoneKey;

	[SerializeField]
	[LocalizedTextKey]
	private string threatLowKey;

	[SerializeField]
	[LocalizedTextKey]
	private string threatModerateKey;

	[SerializeField]
	[LocalizedTextKey]
	private string threatWarningKey;

	[SerializeField]
	[LocalizedTextKey]
	private string threatDangerKey;

	[SerializeField]
	[LocalizedTextKey]
	private string hudVisualKey;

	[SerializeField]
	private Image crystalsImage;

	[SerializeField]
	private Sprite standardSprite;

	[SerializeField]
	private Sprite lowSprite;

	[SerializeField]
	private Sprite warningSprite;

	[SerializeField]
	private Sprite dangerSprite;

	private SaveManager saveManager;

	/// <summary>
	/// Last value passed to EnableVisibility, kept so ShowCount can reapply it through
	/// RefreshVisibility.
	/// </summary>
	private bool visibilityEnabled;

	/// <summary>
	/// Updated by Refresh only while crystals are shown, and it persists for later ShowCount calls.
	/// </summary>
	private bool rawCountOnly;

	public void SetSaveManager(SaveManager saveManager)
	{
		this.saveManager = saveManager;
	}

	/// <summary>
	/// The shown number comes from the save data read by Refresh, not from count. Refresh is called
	/// without rawCountOnly, so this path resets the raw flag to false.
	/// </summary>
	public override void ChangeCount(int count)
	{
		base.ChangeCount(count);
		Refresh(saveManager);
	}

	public void Refresh(SaveManager saveManager, bool rawCountOnly = false)
	{
		// When crystals are hidden, the raw flag, the stored manager and the shown count are all
		// left unchanged.
		bool showCrystals = saveManager.ShowPactCrystals();
		EnableVisibility(showCrystals);
		if (showCrystals)
		{
			this.rawCountOnly = rawCountOnly;
			HellforgedSaveData dlcSaveData = saveManager.GetDlcSaveData<HellforgedSaveData>(LansaLix.DLC.Hellforged);
			SetSaveManager(saveManager);
			ShowCount(dlcSaveData.GetCrystals());
		}
	}

	public void EnableVisibility(bool show)
	{
		visibilityEnabled = show;
		RefreshVisibility();
	}

	protected override void ShowCount(int count)
	{
		currentlyDisplayedCount = count;
		if (rawCountOnly)
		{
			countLabel.SetTextSafe(LocalizationUtil.FormatNumber(count));
		}
		else
		{
			// The localized hudVisualKey text is a format string that takes the formatted count as
			// {0} and the required total as {1}.
			countLabel.SetTextSafe(string.Format(hudVisualKey.Localize(), LocalizationUtil.FormatNumber(count), LocalizationUtil.FormatNumber(NumRequiredCrystals)));
		}
		// These defaults remain when saveManager is null or the count is zero: the standard sprite
		// and the "none" threat key.
		Sprite sprite = standardSprite;
		string threatKey = threatNoneKey;
		if (saveManager != null)
		{
			// Thresholds are tested from highest to lowest, so the first match wins. Example: with
			// LowAmount 10, WarningAmount 30 and DangerAmount 60, a count of 35 gives the warning
			// sprite and key, 12 gives the low sprite with the moderate key, 5 keeps the standard
			// sprite with the low key, and 0 keeps "none".
			HellforgedThreatLevel hellforgedThreatLevelAtDistance = saveManager.GetBalanceData().GetHellforgedThreatLevelAtDistance(saveManager.GetCurrentDistance());
			if (count >= hellforgedThreatLevelAtDistance.DangerAmount)
			{
				sprite = dangerSprite;
				threatKey = threatDangerKey;
			}
			else if (count >= hellforgedThreatLevelAtDistance.WarningAmount)
			{
				sprite = warningSprite;
				threatKey = threatWarningKey;
			}
			else if (count >= hellforgedThreatLevelAtDistance.LowAmount)
			{
				sprite = lowSprite;
				threatKey = threatModerateKey;
			}
			else if (count > 0)
			{
				threatKey = threatLowKey;
			}
		}
		crystalsImage.sprite = sprite;
		RefreshVisibility();
		RefreshTooltip(threatKey);
	}

	private void RefreshVisibility()
	{
		base.gameObject.SetActive(visibilityEnabled);
	}

	private void RefreshTooltip(string threatKey)
	{
		// The base title and pluralized body are set first, and the threat-level section is
		// appended to them. Its title fills the localized title format with the localized threat
		// level name.
		GameObjectUtil.OrNull(tooltipProvider)?.SetTooltipLocalized(tooltipTitleKey.Localize(), LocalizationUtil.LocalizeWithNumberPlural(tooltipBodyFormatKey, currentlyDisplayedCount));
		string contentTitle = string.Format(threatLevelTooltipTitleKey.Localize(), threatKey.Localize());
		tooltipProvider.AddTooltip(new TooltipContent(contentTitle, threatLevelTooltipBodyKey.Localize()));
	}
}
