/*
 * Card-played relic parameters: the CardState, room index, CardStatistics and the list of target
 * characters.
 */
using System.Collections.Generic;

public sealed class CardPlayedRelicEffectParams : RelicEffectParams
{
	public CardState cardState;

	public int roomIndex;

	public CardStatistics cardStatistics;

	public List<CharacterState> targets;

	public CardPlayedRelicEffectParams(RelicEffectParams relicParams)
		: base(relicParams)
	{
	}
}
