/*
 * HUD counter shown only when hasArmorRelic is true; outside battle its count is set to the
 * baseline value, and each shown count also rewrites the tooltip body, pluralized by the displayed
 * number.
 */
using TMPro;
using UnityEngine;

public sealed class PyreArmorUI : HudCountUI
{
	public struct Parameters
	{
		public bool hasArmorRelic;

		public bool isInBattle;

		public int baselineArmor;
	}

	[SerializeField]
	private TooltipProviderComponent tooltipProvider;

	[SerializeField]
	[LocalizedTextKey]
	private string tooltipTitleKey;

	[SerializeField]
	[LocalizedTextKey]
	private string tooltipBodyFormatKey;

	private bool visibilityEnabled;

	public void SetData(Parameters parameters)
	{
		visibilityEnabled = parameters.hasArmorRelic;
		if (!parameters.isInBattle)
		{
			ChangeCount(parameters.baselineArmor);
		}
		RefreshVisibility();
	}

	protected override void ShowCount(int count)
	{
		base.ShowCount(count);
		RefreshVisibility();
		RefreshTooltip();
	}

	private void RefreshVisibility()
	{
		// Also runs from ShowCount, so every count change reapplies the visibility flag.
		base.gameObject.SetActive(visibilityEnabled);
	}

	private void RefreshTooltip()
	{
		tooltipProvider.OrNull()?.SetTooltipLocalized(tooltipTitleKey.Localize(), tooltipBodyFormatKey.LocalizeWithNumberPlural(currentlyDisplayedCount));
	}
}
