/*
 * Filters cards by type. Option 0 is Monster and option 1 is Spell, with no offset. Each label is
 * a key string built from the type name.
 */
using System.Collections.Generic;

public sealed class TypeFilter : OptionsFilter
{
	private readonly List<CardType> cardTypes = new List<CardType>
	{
		CardType.Monster,
		CardType.Spell
	};

	public override bool appliesToUndiscoveredCards => true;

	public override bool FilterCard(CardState card, SaveManager saveManager)
	{
		return card.GetCardType() == GetCurrentValue(cardTypes);
	}

	public override List<OptionDisplay> GetOptions()
	{
		List<OptionDisplay> list = new List<OptionDisplay>();
		foreach (CardType cardType in cardTypes)
		{
			list.Add(new OptionDisplay($"Filter_CardType_{cardType}"));
		}
		return list;
	}

	public override string ToString()
	{
		return "Type:" + GetCurrentValue(cardTypes);
	}
}
