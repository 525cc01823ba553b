/*
 * Links data to a class, by object or by ID, and to an unlock level.
 */
using UnityEngine;

public interface IUnlockableData
{
    ClassData GetLinkedClass();
    string GetLinkedClassID();
    int GetUnlockLevel();
}
