/// <summary>
/// Source for localized text. It exposes effects and traits by count and index, and parameter
/// values and nullable plural amounts by name, using relic, save and character context. It also
/// gives a debug name and a card-played cost stat modifier.
/// </summary>
public interface ILocalizationEffectPower
{
	string GetDebugName();

	int GetNumEffects();

	ICardEffectDataOrState GetEffectDataOrState(int effectIdx);

	int GetNumTraits();

	ICardTraitDataOrState GetCardTraitDataOrState(int traitIdx);

	string GetLocalizationParameterValue(string param, RelicManager relicManager, SaveManager saveManager, CharacterState characterContext);

	int? GetLocalizationParameterPluralAmount(string param, RelicManager relicManager, SaveManager saveManager, CharacterState characterContext);

	int GetCardPlayedCostStatModifier();
}
