/*
 * Has no gameplay effect of its own: it reads the configured characters and returns the first one,
 * through GetValueOrDefault, for tooltips of generated characters.
 */
using System.Collections.Generic;

public sealed class RelicEffectOnlyTooltips : RelicEffectBase, ICharacterGeneratingRelicEffect
{
	private List<CharacterData> paramCharacters;

	public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, relicData, relicEffectData);
		paramCharacters = relicEffectData.GetParamCharacters();
	}

	public CharacterData GetGeneratedCharacterDataForTooltip()
	{
		return paramCharacters.GetValueOrDefault(0);
	}
}
