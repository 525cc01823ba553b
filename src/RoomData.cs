/*
 * Serialized settings for one room type: localization keys for its name and description, whether
 * it is the pyre room, whether combat is allowed, and the prefab that RoomManager instantiates for
 * it.
 */
using UnityEngine;

public class RoomData : GameData, IAssetKey
{
    [SerializeField, LocalizedTextKey] private string nameKey;

    [SerializeField, LocalizedTextKey] private string overrideRoomDescriptionKey;

    [SerializeField] private bool isPyreRoom;

    [SerializeField] private bool combatAllowed = true;
    [SerializeField] private GameObject prefab3D;

    /// <summary>
    /// The asset key is the Unity object name of this data asset.
    /// </summary>
    public string GetAssetKey()
    {
        return name;
    }

    public string GetName()
    {
        return nameKey.Localize();
    }
    
    public string GetDescriptionKey()
    {
        return overrideRoomDescriptionKey;
    }

    public string GetDescription()
    {
        return overrideRoomDescriptionKey.Localize();
    }

    public bool GetIsPyreRoom()
    {
        return isPyreRoom;
    }

    public bool GetCombatAllowed()
    {
        return combatAllowed;
    }

    public GameObject GetPrefab()
    {
        return prefab3D;
    }
}
