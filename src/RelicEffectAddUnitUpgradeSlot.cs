/// <summary>
/// Adds one card upgrade slot, applying to Monster cards.
/// </summary>
public sealed class RelicEffectAddUnitUpgradeSlot : RelicEffectBase, IModifyCardUpgradeSlotCountRelicEffect
{
    public int Value => 1;
    public CardType CardType => global::CardType.Monster;
}
