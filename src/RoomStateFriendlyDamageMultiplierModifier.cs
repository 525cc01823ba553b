/*
 * Damage modifier for Monsters-team attackers that returns their unmodified attack damage times
 * the integer parameter. For example, 10 damage with a parameter of 2 yields 20; any other team
 * yields 0.
 */
using LansaLix;

public sealed class RoomStateFriendlyDamageMultiplierModifier : RoomStateModifierBase, IRoomStateDamageModifier
{
    private int damageMultiplier;

    public override void Initialize(RoomModifierData roomModifierData, RoomManager roomManager)
    {
        base.Initialize(roomModifierData, roomManager);

        this.damageMultiplier = roomModifierData.GetParamInt();
    }

    public int GetModifiedDamage(Damage.Type damageType, CharacterState attackerState, bool requestingForCharacterStats)
    {
        if (attackerState.GetTeamType() == Team.Type.Monsters)
        {
            return (attackerState.GetUnmodifiedAttackDamage(true) * this.damageMultiplier);
        }
        return 0;
    }
}
