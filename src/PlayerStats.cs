/*
 * Models leaderboard statistics for a player: per-class records, win streaks grouped by level
 * bucket, and overall figures derived from the class list. PlayerStatsArray wraps an array of
 * these for reading friends' stats. PlayerStatFocus names which stat to read, optionally for one
 * class; GetPlayerStatFocusValue resolves it against the stored data, and GetPlayerStatComparisons
 * builds focus-based comparisons between a finished run and this player. ClassStats folds a run's
 * results into its maxima and win count.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// used for unmarshalling friend's stats
[System.Serializable]
public sealed class PlayerStatsArray
{
    [SerializeField]
    PlayerStats[] playerStats;

    public PlayerStats[] GetPlayerStats()
    {
        return playerStats;
    }
}

[System.Serializable]
public sealed class PlayerStats
{
    [SerializeField]
    string playerId;
    /// <summary>
    /// Not serialized; filled only through SetFriendlyName.
    /// </summary>
    string playerFriendlyName;
    
    // data filled in from the current context of the leaderboards
    public int Rank
    {
        get;
        set;
    }

    public string PlayerId
    {
        get => playerId;
    }

    public string PlayerFriendlyName
    {
        get
        {
            // Falls back to the id when the friendly name is null or empty.
            return
                !string.IsNullOrEmpty(playerFriendlyName) ? playerFriendlyName : playerId;
        }
    }

    public int MaxAscensionLevelOverall
    {
        // Needs at least one class entry, because LINQ Max over an empty sequence of ints throws;
        // MaxScoreOverall has the same rule.
        get => classStats.Max(c => c.MaxAscensionLevel);
    }

    public int WinCountOverall
    {
        // Sum over an empty list gives 0, unlike the Max-based properties.
        get => classStats.Sum(c => c.WinCount);
    }

    public int MaxScoreOverall
    {
        get => classStats.Max(c => c.MaxScore);
    }

    [SerializeField]
    List<ClassStats> classStats = new List<ClassStats>();
    public List<ClassStats> ClassStats
    {
        get => classStats;
    }

    [SerializeField]
    List<WinStreak> winStreaksStats = new List<WinStreak>();
    public List<WinStreak> WinStreaksStats
    {
        get => winStreaksStats;
    }

    /// <summary>
    /// An auto-property, so Unity serialization does not store it.
    /// </summary>
    public Texture2D AvatarTexture { get; set; }

    public void SetFriendlyName(string friendlyName)
    {
        playerFriendlyName = friendlyName;
    }

    public int GetPlayerStatFocusValue(PlayerStatFocus playerStatFocus)
    {
        int outValue = 0;

        // A null or empty ClassId means the stat is read across all classes.
        if (string.IsNullOrEmpty(playerStatFocus.ClassId))
        {
            switch (playerStatFocus.StatType)
            {
                case PlayerStatFocus.PlayerStatType.AscensionLevel:
                    outValue = MaxAscensionLevelOverall;
                    break;
                case PlayerStatFocus.PlayerStatType.WinCount:
                    outValue = WinCountOverall;
                    break;
                case PlayerStatFocus.PlayerStatType.WinStreak:
                    // A bucket with no entry gives 0; two entries with the same bucket start level
                    // make SingleOrDefault throw.
                    outValue = winStreaksStats.SingleOrDefault(s => s.bucketStartLevel == playerStatFocus.WinStreakBucketStartLevel)?.length ?? 0;
                    break;
                case PlayerStatFocus.PlayerStatType.Score:
                    outValue = MaxScoreOverall;
                    break;
            }
        }
        else
        {
            // A class with no entry leaves the result at 0; duplicate class ids make
            // SingleOrDefault throw.
            var cStats = ClassStats.SingleOrDefault(c => c.ClassId == playerStatFocus.ClassId);
            if (cStats != null)
            { 
                // No per-class win streak exists, so WinStreak with a class id returns 0.
                switch (playerStatFocus.StatType)
                {
                    case PlayerStatFocus.PlayerStatType.AscensionLevel:
                        outValue = cStats.MaxAscensionLevel;
                        break;
                    case PlayerStatFocus.PlayerStatType.WinCount:
                        outValue = cStats.WinCount;
                        break;
                    case PlayerStatFocus.PlayerStatType.Score:
                        outValue = cStats.MaxScore;
                        break;
                }
            }
        }

        return outValue;
    }        

    public int? GetPlayerStatFocusAdditionalValue(PlayerStatFocus playerStatFocus)
    {
        // Always null; no stat type has an additional value here.
        return null;
    }

    public List<IStatComparisonResult> GetPlayerStatComparisons(PlayerStats currentPlayerStats, RunAggregateData currentRunData)
    {
        List<IStatComparisonResult> comparisons = new List<IStatComparisonResult>();
        {
            // Score comparison for the run's main class, with this player as the other side; it is
            // added only when GetCompareValue is above zero.
            var clasScorePlayerStatFocus = new PlayerStatFocus() { StatType = PlayerStatFocus.PlayerStatType.Score, ClassId = currentRunData.GetMainClassID() };
            var comparison = new PlayerStatComparisonResult(currentRunData.GetScore(), this, clasScorePlayerStatFocus);
            if (comparison.GetCompareValue() > 0)
            {
                comparisons.Add(comparison);
            }
        }

        // Ascension and win count comparisons are added only for victorious runs, and take their
        // values from currentPlayerStats rather than from the run, while the score comparison uses
        // the run's own score.
        if (currentRunData.GetVictory())
        {
            {
                var clasAscensionPlayerStatFocus = new PlayerStatFocus() { StatType = PlayerStatFocus.PlayerStatType.AscensionLevel, ClassId = currentRunData.GetMainClassID() };
                comparisons.Add(new PlayerStatComparisonResult(currentPlayerStats.GetPlayerStatFocusValue(clasAscensionPlayerStatFocus), this, clasAscensionPlayerStatFocus));
            }

            {
                var classWinCountPlayerStatFocus = new PlayerStatFocus() { StatType = PlayerStatFocus.PlayerStatType.WinCount, ClassId = currentRunData.GetMainClassID() };
                comparisons.Add(new PlayerStatComparisonResult(currentPlayerStats.GetPlayerStatFocusValue(classWinCountPlayerStatFocus), this, classWinCountPlayerStatFocus));
            }
        }

        return comparisons;
    }
}

[System.Serializable]
public sealed class ClassStats
{
    [SerializeField]
    string classId;
    [SerializeField]
    int maxAscensionLevel;
    [SerializeField]
    int winCount;
    [SerializeField]
    int maxScore;

    public string ClassId
    {
        get => classId;
    }

    public int MaxAscensionLevel
    {
        get => maxAscensionLevel;
    }

    public int WinCount
    {
        get => winCount;
    }

    public int MaxScore
    {
        get => maxScore;
    }

    public void UpdateFromCurrentRun(RunAggregateData currentRun)
    {
        // Keeps the larger value: stored ascension 4 and run ascension 6 gives 6, while a run at 3
        // leaves 4. Score follows the same rule.
        maxAscensionLevel = Mathf.Max(currentRun.GetAscensionLevel(), maxAscensionLevel);
        // Adds one win per victorious call, so applying the same run twice counts it twice.
        winCount = currentRun.GetVictory() ? winCount + 1 : winCount;
        maxScore = Mathf.Max(currentRun.GetScore(), maxScore);
    }
}

[System.Serializable]
public sealed class WinStreak
{
    [SerializeField]
    public int length;

    [SerializeField]
    public int bucketStartLevel;

    public static string GetBucketNameKey(int bucketStartLevel)
    {
        // Builds a localization key by appending the bucket start level, e.g. 5 gives
        // WinStreak_BucketName5.
        return $"WinStreak_BucketName{bucketStartLevel}";
    }

    public static string GetBucketDescriptionKey(int bucketStartLevel)
    {
        return $"WinStreak_BucketDescription{bucketStartLevel}";
    }
}

// specifies the player stat to showcase on the friend's comparison view
public sealed class PlayerStatFocus
{
    public enum PlayerStatType
    {
        AscensionLevel,
        WinStreak,
        WinCount,
        Score,
    }

    public PlayerStatType StatType { get; set; }
    public string ClassId { get; set; }
    public int WinStreakBucketStartLevel { get; set; }

    public string GetLocalizedStatType()
    {
        string localizedStatType = string.Empty;
        switch (StatType)
        {
            case PlayerStatType.AscensionLevel:
                localizedStatType = "ScreenGameOver_StatAscension_FriendComparison".Localize();
                break;
            case PlayerStatType.WinCount:
                localizedStatType = "ScreenGameOver_StatWinCount_FriendComparison".Localize();
                break;
            case PlayerStatType.WinStreak:
                localizedStatType = "ScreenGameOver_StatWinStreak_FriendComparison".Localize();
                break;
            // Score and any unlisted type both get the score label.
            default:
                localizedStatType = "ScreenGameOver_StatScore_FriendComparison".Localize();
                break;
        }

        return localizedStatType;
    }
}
