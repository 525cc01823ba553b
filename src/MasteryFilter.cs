/*
 * Filters cards by mastery level. Option 0 is "any". Options 1 to 3 map to None, Mastered and
 * DivineMastered. Cards that do not count toward mastery pass only the "any" option. A
 * divine-mastered card also satisfies the Mastered option.
 */
using System.Collections.Generic;
using I2.Loc;
using LansaLix;

public sealed class MasteryFilter : OptionsFilter
{
	/// <summary>
	/// DivineMastered must stay last, because GetOptions can drop it and the earlier options must
	/// keep their indices.
	/// </summary>
	private readonly List<CardUI.MasteryType> values = new List<CardUI.MasteryType>
	{
		CardUI.MasteryType.None,
		CardUI.MasteryType.Mastered,
		CardUI.MasteryType.DivineMastered
	};

	private static int INITIAL_OFFSET = 1;

	public override bool appliesToUndiscoveredCards => true;

	public override bool FilterCard(CardState card, SaveManager saveManager)
	{
		if (optionIndex == 0)
		{
			return true;
		}
		CardData cardData = saveManager.GetAllGameData()?.FindCardData(card.GetCardDataID());
		// Cards with no card data, or that are excluded from mastery, are hidden whenever a
		// specific mastery level is chosen.
		if (cardData == null || !cardData.ShouldCountTowardsMastery())
		{
			return false;
		}
		CardUI.MasteryType mastery = saveManager.GetMastery(card);
		CardUI.MasteryType currentValue = GetCurrentValue(values, INITIAL_OFFSET);
		if (mastery != currentValue)
		{
			if (mastery == CardUI.MasteryType.DivineMastered)
			{
				// Example: a DivineMastered card with option 2 (Mastered) passes; with option 1
				// (None) it does not.
				return currentValue == CardUI.MasteryType.Mastered;
			}
			return false;
		}
		return true;
	}

	public override List<OptionDisplay> GetOptions()
	{
		List<OptionDisplay> list = new List<OptionDisplay>();
		list.Add(new OptionDisplay("Compendium_Filter_Mastery_Any".Localize()));
		foreach (CardUI.MasteryType value in values)
		{
			// Without that DLC installed, the divine option is left out, giving only options 0 to
			// 2.
			if (value != CardUI.MasteryType.DivineMastered || AppManager.PlatformServices.IsDlcInstalled(DLC.Hellforged))
			{
				list.Add(new OptionDisplay(("Compendium_Filter_Mastery_" + value).Localize(), null));
			}
		}
		return list;
	}

	public override string ToString()
	{
		return "Mastery: " + GetCurrentValue(values, INITIAL_OFFSET);
	}
}
