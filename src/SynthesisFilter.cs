/*
 * Holds a single-option toggle whose state is read through IsToggleEnabled. Its card filter lets
 * every card through.
 */
using System.Collections.Generic;

public sealed class SynthesisFilter : OptionsFilter
{
	private List<bool> options = new List<bool> { true };

	public override bool appliesToUndiscoveredCards => false;

	/// <summary>
	/// True only while optionIndex is 0; any other index falls outside the one-entry list and gives
	/// false.
	/// </summary>
	public bool IsToggleEnabled => GetCurrentValue(options);

	public override bool FilterCard(CardState card, SaveManager saveManager)
	{
		return true;
	}

	public override List<OptionDisplay> GetOptions()
	{
		return new List<OptionDisplay>
		{
			new OptionDisplay("ScreenDeck_SynthesisTooltipsButton")
		};
	}

	public override string ToString()
	{
		return "Synthesis:" + GetCurrentValue(options);
	}
}
