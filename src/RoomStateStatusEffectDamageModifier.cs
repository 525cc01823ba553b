/*
 * Damage modifier that adds a flat amount, the integer parameter, when the attacker has any of the
 * status effects listed in the data. The stack counts in that data are ignored.
 */
using System.Collections.Generic;
using LansaLix;

public sealed class RoomStateStatusEffectDamageModifier : RoomStateModifierBase, IRoomStateDamageModifier
{
    private int modifiedDamage;
    private List<string> statusEffects = new List<string>();

    public override void Initialize(RoomModifierData roomModifierData, RoomManager roomManager)
    {
        base.Initialize(roomModifierData, roomManager);
        this.modifiedDamage = roomModifierData.GetParamInt();
        foreach (StatusEffectStackData statusEffect in roomModifierData.GetParamStatusEffects())
        {
            statusEffects.Add(statusEffect.statusId);
        }
    }

    public int GetModifiedDamage(Damage.Type damageType, CharacterState attackerState, bool requestingForCharacterStats)
    {
        // Returns on the first status found, so holding several listed effects still adds the
        // amount only once.
        foreach (string statusEffect in this.statusEffects)
        {
            if (attackerState.HasStatusEffect(statusEffect))
            {
                return this.modifiedDamage;
            }
        }

        return 0;
    }
}
