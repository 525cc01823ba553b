/// <summary>
/// Exposes an array of status effect stack data for a relic effect.
/// </summary>
public interface IStatusEffectRelicEffect
{
    StatusEffectStackData[] GetStatusEffects ();
}
