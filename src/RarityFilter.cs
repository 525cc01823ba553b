/*
 * Filters cards by rarity. Option index N selects entry N of the rarity list with no offset. The
 * Champion entry has no label text, only tooltip text.
 */
using System.Collections.Generic;
using I2.Loc;

public sealed class RarityFilter : OptionsFilter
{
	private readonly List<CollectableRarity> cardRarities = new List<CollectableRarity>(4)
	{
		CollectableRarity.Champion,
		CollectableRarity.Common,
		CollectableRarity.Uncommon,
		CollectableRarity.Rare
	};

	public override bool appliesToUndiscoveredCards => true;

	public override bool FilterCard(CardState card, SaveManager saveManager)
	{
		return card.GetRarityType() == GetCurrentValue(cardRarities);
	}

	public override List<OptionDisplay> GetOptions()
	{
		List<OptionDisplay> list = new List<OptionDisplay>();
		foreach (CollectableRarity cardRarity in cardRarities)
		{
			// The label is a key string and is not localized here, while the tooltip is localized.
			list.Add(new OptionDisplay((cardRarity != CollectableRarity.Champion) ? $"Filter_CardRarity_{cardRarity}" : null, $"CardRarity_{cardRarity}".Localize()));
		}
		return list;
	}

	public override string ToString()
	{
		return "Rarity:" + GetCurrentValue(cardRarities);
	}
}
