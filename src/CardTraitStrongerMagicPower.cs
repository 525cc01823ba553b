/*
 * Trait that sets the card's magic power multiplier to 5 and describes it with card text, a
 * tooltip and an extra Magic Power keyword tooltip.
 */
using LansaLix.Loading;
using UnityEngine;
using UnityEngine.UI;

public sealed class CardTraitStrongerMagicPower : CardTraitState
{
	private const int MagicPowerMultiplier = 5;

	public override int GetMagicPowerMultiplier() => MagicPowerMultiplier;

	public override string GetCardText()
	{
		return LocalizeTraitKey("CardTraitStrongMagicPower_CardText");
	}

	public override string GetCardTooltipTitle()
	{
		return LocalizeTraitKey("CardTraitStrongMagicPower_TooltipTitle");
	}

	public override string GetCardTooltipText()
	{
		// The tooltip text is a format string filled with the constant, so changing
		// MagicPowerMultiplier also changes the number shown.
		return string.Format("CardTraitStrongMagicPower_TooltipText".Localize(), MagicPowerMultiplier);
	}

	public override void CreateAdditionalTooltips(TooltipContainer tooltipContainer)
	{
		// Also show tooltip for Magic Power since really this trait increases it.
		TooltipUI tooltipUI = tooltipContainer.InstantiateTooltip("CardTraitMagicPower", TooltipDesigner.TooltipDesignType.Keyword, false);
		string title = LocalizeTraitKey("CardTraitMagicPower_TooltipTitle");
		string description = "CardTraitMagicPower_TooltipText".Localize();
		// The null check skips setting text when the container returns no tooltip.
		tooltipUI?.Set(title, description);
	}
}
