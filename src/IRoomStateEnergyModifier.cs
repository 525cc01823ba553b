/*
 * Supplies a modified energy value; it does not extend IRoomStateModifier.
 */
using UnityEngine;

public interface IRoomStateEnergyModifier
{
    int GetModifiedEnergy();
}
