/*
 * Supplies a relic's generated cards for tooltips, either as data or as state. The state form also
 * reports whether to show a title.
 */
using System.Collections.Generic;

public interface ICardGeneratingRelicEffect
{
	List<CardData> GetGeneratedCardDataForTooltip();

	List<CardState> GetGeneratedCardStateForTooltip(out bool showTitle);
}
