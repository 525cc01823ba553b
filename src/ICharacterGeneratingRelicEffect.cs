/// <summary>
/// Returns the character data a relic generates, for use in its tooltip.
/// </summary>
public interface ICharacterGeneratingRelicEffect
{
	CharacterData GetGeneratedCharacterDataForTooltip();
}
