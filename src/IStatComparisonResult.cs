using I2.Loc;

using LansaLix;


using UnityEngine;

/// <summary>results of a comparison between two stats on our games - for mastery emblem purposes</summary><remarks>assumes all our data is int, will need to change if/when that changes</remarks>
public interface IStatComparisonResult
{
    StatComparisonType GetComparisonType();

    StatResultType GetResultType();

    bool HighValuesAreBetter();

    int GetCurrentValue();

    int GetCompareValue();

    string GetCurrentValueLocalized();

    string GetCompareValueLocalized();

    /// <summary>
    /// Friend whose value is being compared against.
    /// </summary>
    string GetCompareFriend();

    float GetVariationPercent();

    string GetStatName();
}

/// <summary>
/// None means no result; the comparison does not apply.
/// </summary>
public enum StatResultType
{
    None,
    /// <summary>Value1 == Value2</summary>
    Same,
    /// <summary>More is Better, Value1 &gt; Value2 or less is better, Value1 &lt; Value2</summary>
    Better,
    /// <summary>More is Better, Value1 &lt; Value2 or less is better, Value1 &gt; Value2</summary>
    Worse
}

public enum StatComparisonType
{
    /// <summary>None</summary>
    None,
    /// <summary>Local</summary>
    Local,
    /// <summary>Friend - best of all current data</summary>
    Friend
}
