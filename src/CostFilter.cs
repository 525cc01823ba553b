/*
 * Filters cards by their unmodified cost through six options. Options 0 to 3 match that exact
 * cost. Option 4 matches cost 4 or more. Option 5 matches only cards that consume all remaining
 * energy (the "X" cost).
 */
using System.Collections.Generic;
using I2.Loc;

public sealed class CostFilter : OptionsFilter
{
	/// <summary>
	/// Serves both as the index of the "N+" option and as its lower cost bound, so the two stay
	/// tied.
	/// </summary>
	private static int FINAL_COST_OPTION = 4;

	public override bool appliesToUndiscoveredCards => false;

	public override bool FilterCard(CardState card, SaveManager saveManager)
	{
		if (optionIndex > FINAL_COST_OPTION)
		{
			return card.IsConsumeRemainingEnergyCostType();
		}
		// Energy-consuming cards never match a numeric cost option.
		if (card.IsConsumeRemainingEnergyCostType())
		{
			return false;
		}
		if (optionIndex == FINAL_COST_OPTION)
		{
			// Example: with option 4 selected, a card costing 6 passes and a card costing 3 does
			// not.
			return card.GetCostWithoutAnyModifications() >= FINAL_COST_OPTION;
		}
		return card.GetCostWithoutAnyModifications() == optionIndex;
	}

	public override List<OptionDisplay> GetOptions()
	{
		List<OptionDisplay> list = new List<OptionDisplay>();
		// Builds FINAL_COST_OPTION + 2 entries: the numeric ones plus the X-cost entry.
		for (int i = 0; i <= FINAL_COST_OPTION + 1; i++)
		{
			list.Add(new OptionDisplay(GetLabel(i)));
		}
		return list;
	}

	public override string ToString()
	{
		return "Cost:" + GetLabel(optionIndex);
	}

	private string GetLabel(int index)
	{
		if (index > FINAL_COST_OPTION)
		{
			return "CardUI_XCostLabel".Localize();
		}
		if (index == FINAL_COST_OPTION)
		{
			// The index itself fills the localized format, so option 4 shows the number 4 with a
			// plus suffix.
			return string.Format("Compendium_Filter_CostPlusFormat".Localize(), index);
		}
		return index.ToString();
	}
}
