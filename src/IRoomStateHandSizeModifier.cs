/*
 * Room modifier that supplies a modified hand size as an int.
 */
using UnityEngine;

public interface IRoomStateHandSizeModifier : IRoomStateModifier
{
    int GetModifiedHandSize();
}
