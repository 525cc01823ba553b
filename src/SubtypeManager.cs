/*
 * Defines the data for each subtype and a registry of them loaded from the balance data.
 * Initialize must run before any lookup, because the static accessors read the registered
 * instance. The first call to AllData copies the list into a static cache. Both lookups search
 * that cache by key.
 */
using Malee;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;

[Serializable]
public sealed class SubtypeData
{
    [SerializeField]
    [LocalizedTextKey(true)]
    private string _subtype;
    [SerializeField]
    private bool _isChampion;
    [SerializeField]
    private bool _isNone;
    [SerializeField]
    private bool _isTreasureCollector;
    [SerializeField]
    private bool _isImp;
    [SerializeField]
    private bool _isPyre;

    public string Key => _subtype;
    public string LocalizedName
    {
        get
        {
            return _subtype.Localize();
        }
    }
    public bool IsChampion => _isChampion;
    public bool IsNone => _isNone;
    public bool IsTreasureCollector => _isTreasureCollector;
    public bool IsImp => _isImp;
    public bool IsPyre => _isPyre;
}

[CreateAssetMenu(fileName = "SubtypeManager", menuName = "Hades/SubtypeManager", order = 2113)]
public sealed class SubtypeManager : ScriptableObject
{
    [SerializeField]
    private AllGameData allGameData;
    [SerializeField, Reorderable]

    private SubtypeDataList subtypeDataList;

    [Serializable]
    class SubtypeDataList : ReorderableArray<SubtypeData> { }

    private static SubtypeManager _instance;
    private static List<SubtypeData> _allData;

    public static void Initialize(AllGameData allGameData)
    {
        _instance = allGameData.GetBalanceData().GetSubtypesData();
    }

    private static SubtypeManager Instance
    {
        get
        {
            return _instance;
        }
    }

    public static List<SubtypeData> AllData
    {
        get
        {
            // The copy is made once. Later calls return the same cached list even if Initialize
            // assigns a different instance.
            List<SubtypeData> allData = _allData ?? new List<SubtypeData>(Instance.subtypeDataList);
            _allData = allData;
            return allData;
        }
    }

    /// <summary>
    /// Results follow the order of AllData, not the order of keys. A key listed twice adds its
    /// subtype twice, and unknown keys are skipped.
    /// </summary>
    public static List<SubtypeData> GetSubtypeData(List<string> keys)
    {
        List<SubtypeData> subtypeDatas = new List<SubtypeData>(keys.Count);

        foreach (SubtypeData subtypeData in AllData)
        {
            foreach(string subtypeKey in keys)
            {
                if (subtypeData.Key == subtypeKey)
                {
                    subtypeDatas.Add(subtypeData);
                }
            }
        }

        return subtypeDatas;
    }

    /// <summary>
    /// Returns the first subtype whose key matches, or null when none does.
    /// </summary>
    public static SubtypeData GetSubtypeData(string key)
    {
        foreach (SubtypeData subtypeData in AllData)
        {
            if (subtypeData.Key == key)
            {
                return subtypeData;
            }
        }

        return null;
    }
}
