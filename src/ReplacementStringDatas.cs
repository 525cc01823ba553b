using System.Collections.Generic;
using UnityEngine;
using Malee;
using System;

/// <summary>
/// Data object used to contain multiple ReplacementStringData
/// </summary>
[CreateAssetMenu(fileName = "ReplacementStringsData", menuName = "Hades/ReplacementStringsData", order = 2505)]
public class ReplacementStringsData : ScriptableObject
{
    /// <summary>
    /// A concrete subclass is needed so Unity can serialize the generic reorderable array.
    /// </summary>
    [Serializable]
    class ReplacementStringList : ReorderableArray<ReplacementStringData> { }

    /// <summary>
    /// The string names the field used as each element's label in the reorderable list.
    /// </summary>
    [SerializeField, Reorderable("_keyword")]
    ReplacementStringList _replacementStrings = new ReplacementStringList();

    public IEnumerable<ReplacementStringData> GetReplacementStrings()
    {
        return _replacementStrings;
    }
}

/// <summary>
/// Data object to contain a pair: the original string and its replacement LOC string key.
/// </summary>
[Serializable]
public class ReplacementStringData
{
    /// <summary>
    /// The text to be replaced.
    /// </summary>
    [SerializeField] string _keyword;
    /// <summary>
    /// A localization key, not the final text; callers localize it.
    /// </summary>
    [LocalizedTextKeyAttribute]
    [SerializeField] string _replacement;

    public string Keyword
    {
        get { return _keyword; }
    }

    public string ReplacementTextKey
    {
        get { return _replacement; }
    }
}
