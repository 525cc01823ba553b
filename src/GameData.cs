/*
 * Base asset type giving each piece of game data a string identifier and an archived flag.
 */
using System;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;

#pragma warning disable 0109, 4014
public abstract class GameData : ScriptableObject, IDataID, IArchivable
{
    [SerializeField]
    [ReadOnly]
    protected string id = System.Guid.NewGuid().ToString();
    [SerializeField]
    private bool isArchived = false;

    public string GetID() => id;
    public bool IsArchived
    {
        get
        {
            if (isArchived)
                return true;
            return false;
        }
    }
}
