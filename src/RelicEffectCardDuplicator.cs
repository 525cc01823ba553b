/// <summary>
/// Empty relic effect; adds nothing to the base class.
/// </summary>
public sealed class RelicEffectCardDuplicator : RelicEffectBase
{
}
