/*
 * ScriptableObject asset that holds a serialized list of RoomModifierData entries and returns that
 * list by reference.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Adds an editor create-asset menu entry for this asset type.
/// </summary>
[CreateAssetMenu(fileName = "RoomStateModifiersData", menuName = ("Hades/RoomStateModifiersData"), order = 2307)]
public class RoomStateModifiersData : ScriptableObject
{
    [SerializeField]
    private List<RoomModifierData> roomStateModifierData;

    public List<RoomModifierData> GetRoomStateModifierData()
    {
        return roomStateModifierData;
    }
}
