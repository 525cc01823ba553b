/// <summary>
/// Shared relic parameters plus one CharacterState; the base of the character-specific parameter
/// classes.
/// </summary>
public class CharacterRelicEffectParams : RelicEffectParams
{
	public CharacterState characterState;

	public CharacterRelicEffectParams(RelicEffectParams relicParams)
		: base(relicParams)
	{
	}
}
