/// <summary>
/// Resolves parameter values and nullable plural amounts by name. The subtype adds one int
/// parameter.
/// </summary>
public interface ILocalizationParameterContext
{
	string GetLocalizationParameterValue(string param);

	int? GetLocalizationParameterPluralAmount(string param);
}
public interface ILocalizationParamInt : ILocalizationParameterContext
{
	int GetParamInt();
}
