/// <summary>
/// Relic effect class that adds no members beyond those of RelicEffectBase.
/// </summary>
public class RelicEffectPurgeToExhaustUpgrade : RelicEffectBase
{
}
