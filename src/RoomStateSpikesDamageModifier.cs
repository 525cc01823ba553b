/*
 * Modifier that scales spikes. For Spikes damage it returns the parameter times the attacker's
 * spikes stacks, and it reports the parameter as the modifier for the "spikes" status.
 */
using LansaLix;

public sealed class RoomStateSpikesDamageModifier : RoomStateModifierBase, IRoomStateDamageModifier, IRoomStateStatusEffectModifier
{
    private int modifiedDamage;

    public override void Initialize(RoomModifierData roomModifierData, RoomManager roomManager)
    {
        base.Initialize(roomModifierData, roomManager);
        this.modifiedDamage = roomModifierData.GetParamInt();
    }

    public int GetModifiedDamage(Damage.Type damageType, CharacterState attacker, bool requestingForCharacterStats)
    {
        if (damageType == Damage.Type.Spikes)
        {
            // A parameter of 2 with 3 spikes stacks gives 6; zero stacks give 0.
            return modifiedDamage * attacker.GetStatusEffectStacks("spikes");
        }
        return 0;
    }

    public int GetStatusEffectModifier(string id)
    {
        if(id == "spikes")
        {
            return this.modifiedDamage;
        }
        return 0;
    }
}
