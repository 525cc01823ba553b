/*
 * Room modifier that supplies a modified buff value as an int.
 */
using UnityEngine;

public interface IRoomStateBuffModifier : IRoomStateModifier
{
    int GetModifiedBuff();
}
