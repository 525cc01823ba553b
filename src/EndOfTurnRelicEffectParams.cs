/// <summary>
/// Shared relic parameters plus the RoomState whose room index end-of-turn effects use to pick
/// targets.
/// </summary>
public sealed class EndOfTurnRelicEffectParams : RelicEffectParams
{
	public RoomState roomState;

	public EndOfTurnRelicEffectParams(RelicEffectParams relicParams)
		: base(relicParams)
	{
	}
}
