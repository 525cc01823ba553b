
/// <summary>
/// Adapts an ILocalizationEffectPower to the parameter-context interface used during localization.
/// The relic manager, save manager and character state given at construction are stored and passed
/// along with every value or plural-amount request, so the effect power can resolve its parameters
/// against them. Any of the three may be null.
/// </summary>
public sealed class CardEffectLocalizationContext : ILocalizationParameterContext
{
	private readonly ILocalizationEffectPower cardEffectContext;

	private readonly RelicManager relicManager;

	private readonly SaveManager saveManager;

	private readonly CharacterState characterContext;

	public CardEffectLocalizationContext(ILocalizationEffectPower cardEffectContext, RelicManager relicManager = null, SaveManager saveManager = null, CharacterState characterContext = null)
	{
		this.cardEffectContext = cardEffectContext;
		this.relicManager = relicManager;
		this.saveManager = saveManager;
		this.characterContext = characterContext;
	}

	public string GetLocalizationParameterValue(string param)
	{
		return cardEffectContext.GetLocalizationParameterValue(param, relicManager, saveManager, characterContext);
	}

	public int? GetLocalizationParameterPluralAmount(string param)
	{
		return cardEffectContext.GetLocalizationParameterPluralAmount(param, relicManager, saveManager, characterContext);
	}
}
