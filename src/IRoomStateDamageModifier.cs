/*
 * Room modifier that returns damage for a type and attacker; the flag marks requests made for
 * character stats.
 */
using UnityEngine;

public interface IRoomStateDamageModifier : IRoomStateModifier
{
    int GetModifiedDamage(Damage.Type damageType, CharacterState attacker, bool requestingForCharacterStats);
}
