/*
 * Room modifier that supplies a modified regen amount as an int.
 */
using UnityEngine;

public interface IRoomStateRegenModifier : IRoomStateModifier
{
    int GetModifiedRegen();
}
