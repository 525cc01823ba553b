/// <summary>
/// Empty effect type adding nothing to the base relic effect.
/// </summary>
public sealed class RelicEffectEnableGooglyEyes : RelicEffectBase
{
}
