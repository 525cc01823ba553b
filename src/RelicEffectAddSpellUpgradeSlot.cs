/*
 * Reports a fixed value of one for the spell card upgrade slot count.
 */
using UnityEngine;

public sealed class RelicEffectAddSpellUpgradeSlot : RelicEffectBase, IModifyCardUpgradeSlotCountRelicEffect
{
    public int Value => 1;

    public CardType CardType => CardType.Spell;
}
