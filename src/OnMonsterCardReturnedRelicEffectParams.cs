/// <summary>
/// Returned monster card parameters: its CardState, the CardPile it went to, and the
/// CharacterState, which may be null.
/// </summary>
public sealed class OnMonsterCardReturnedRelicEffectParams : RelicEffectParams
{
	public CardState card;

	public CardPile cardPile;

	public CharacterState character;

	public OnMonsterCardReturnedRelicEffectParams(RelicEffectParams relicParams)
		: base(relicParams)
	{
	}
}
