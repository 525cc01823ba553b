/// <summary>
/// Relic effect that declares no members beyond those of RelicEffectBase.
/// </summary>
public sealed class RelicEffectNull : RelicEffectBase
{
}
