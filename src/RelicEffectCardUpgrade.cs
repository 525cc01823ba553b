/// <summary>
/// Declares the card-upgrade relic interface but adds no members.
/// </summary>
public sealed class RelicEffectCardUpgrade : RelicEffectBase, ICardUpgradeRelicEffect, IRelicEffect
{
}
