/*
 * Lowers the upgrade slot count of monster cards by one through the slot-count modifier interface.
 */
using UnityEngine;


public sealed class RelicEffectRemoveUnitUpgradeSlot : RelicEffectBase, IModifyCardUpgradeSlotCountRelicEffect
{
    public int Value => -1;
    public CardType CardType => global::CardType.Monster;
}
