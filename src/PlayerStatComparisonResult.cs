/*
 * Compares the current player's value for one stat focus with a friend's stats as a Friend
 * comparison, where higher numbers always count as better and the name comes from the focus.
 */
using UnityEngine;

public class PlayerStatComparisonResult : StatComparisonResult
{
    private PlayerStatFocus statFocus;
    private PlayerStats comparePlayerStats;

    /// <summary>
    /// The friend's value is read through the focus once here and stored as an int, so the result
    /// stays fixed.
    /// </summary>
    public PlayerStatComparisonResult(int currentValue, PlayerStats comparePlayerStats, PlayerStatFocus statFocus) : base(currentValue, comparePlayerStats.GetPlayerStatFocusValue(statFocus))
    {
        this.statFocus = statFocus;
        this.comparePlayerStats = comparePlayerStats;
    }

    public override string GetCompareFriend()
    {
        return comparePlayerStats.PlayerFriendlyName;
    }

    public override StatComparisonType GetComparisonType()
    {
        return StatComparisonType.Friend;
    }

    public override bool HighValuesAreBetter()
    {
        return true;
    }
    
    public override string GetStatName()
    {
        return statFocus.GetLocalizedStatType();
    }
}
