/// <summary>
/// Relic effect with a bool test and a synchronous apply, both taking base relic parameters.
/// </summary>
public interface IDepartDestinationRelicEffect : IRelicEffect
{
	bool TestEffect(RelicEffectParams relicEffectParams);

	void ApplyEffect(RelicEffectParams relicEffectParams);
}
