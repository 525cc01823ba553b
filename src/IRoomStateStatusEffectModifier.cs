/*
 * Room modifier that returns an int adjustment for a status effect ID.
 */
using UnityEngine;

public interface IRoomStateStatusEffectModifier : IRoomStateModifier
{
    int GetStatusEffectModifier(string statusEffectId);
}
