/*
 * Lowers the upgrade slot count of spell cards by one through the slot-count modifier interface.
 */
using UnityEngine;


public sealed class RelicEffectRemoveSpellUpgradeSlot : RelicEffectBase, IModifyCardUpgradeSlotCountRelicEffect
{
    public int Value => -1;
    public CardType CardType => global::CardType.Spell;
}
