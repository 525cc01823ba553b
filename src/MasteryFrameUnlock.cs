/*
 * Tracks progress toward unlock criteria. Each subclass supplies a current count and a fixed
 * target, and the base reports unlocked once the count reaches the target. The base also builds
 * localized instructions and a "current / target" progress string from those two numbers. Counts
 * are fed from outside: through UpdateStatus after a run, through UpdateHellforgedStatus from
 * hellforged save data, or, for challenge wins, from a list of completed challenges. The daily
 * variant keeps a list of date strings and trims it so that only the latest run of consecutive
 * days counts toward its streak.
 */
using LansaLix.Logging;
using UnityEngine;

[System.Serializable]
public abstract class UnlockedMasteryCriteriaBase : IUnlockedMasteryCriteria
{
    /// <summary>
    /// Fixed threshold that the current count must reach; each subclass returns a constant.
    /// </summary>
    protected abstract int GetTargetUnlockCount();
    
    protected abstract int GetCurrentCount();

    /// <summary>
    /// Subclasses override this with their own localization key for the instructions.
    /// </summary>
    protected virtual string instructionsKey { get; }

    public bool IsUnlocked()
    {
        // Uses greater-or-equal, so a count past the target, such as 4 of 3, still reads as
        // unlocked.
        return GetCurrentCount() >= GetTargetUnlockCount();
    }

    public virtual string GetUnlockInstructions()
    {
        // The target count is passed as the number so the localized text can pick its plural form.
        return LocalizationUtil.LocalizeWithNumberPlural(instructionsKey, GetTargetUnlockCount());
    }

    public virtual string GetProgressString()
    {
        // Fills the localized divide format with the formatted current and target counts, for
        // example 2 and 3.
        return string.Format("TextFormat_Divide".Localize(), LocalizationUtil.FormatNumber(GetCurrentCount()), LocalizationUtil.FormatNumber(GetTargetUnlockCount()));
    }

    /// <summary>
    /// Empty by default; subclasses that count runs override it. challengeStartTime stays default
    /// unless the caller passes a daily challenge start time.
    /// </summary>
    public virtual void UpdateStatus(RunAggregateData runAggregateData, System.DateTime challengeStartTime = default(System.DateTime))
    {
    }
    
    /// <summary>
    /// Empty by default; only criteria that read hellforged save data override it.
    /// </summary>
    public virtual void UpdateHellforgedStatus(HellforgedMetagameSaveData hellforgedMetagameSaveData)
    {
    }
}

[System.Serializable]
public sealed class DailyUnlockedMasteryCriteria : UnlockedMasteryCriteriaBase
{
    /// <summary>
    /// Dates are stored as yyyy-MM-dd strings in the order they were played. The list's length is
    /// the streak progress, and it is serialized so the streak persists.
    /// </summary>
    [SerializeField] private System.Collections.Generic.List<string> datesPlayed = new System.Collections.Generic.List<string>();
    
    protected override string instructionsKey => "MasteryFrameUnlockCriteria_Daily";

    protected override int GetTargetUnlockCount()
    {
        return 3;
    }

    protected override int GetCurrentCount()
    {
        return datesPlayed.Count;
    }

    public override void UpdateStatus(RunAggregateData runAggregateData, System.DateTime challengeStartTime = default(System.DateTime))
    {
        // Stops counting once unlocked, and ignores non-daily runs or a call made without a start
        // time.
        if (IsUnlocked() || runAggregateData.GetRunTypeEnum() != RunType.Daily || challengeStartTime == default(System.DateTime))
        {
            return;
        }

        // Only the date part is kept, so two runs of the same day's challenge map to one entry.
        string dateString = challengeStartTime.ToString("yyyy-MM-dd");
        // Only the last entry is compared, which is enough while entries are appended in date
        // order; replaying the same day does not grow the streak.
        if (datesPlayed.Count > 0 && datesPlayed[datesPlayed.Count - 1] == dateString)
        {
            Log.Verbose(LogGroups.Compendium, "Skipping Daily Challenge streak check - current date " + dateString + " is the same as the most recent date: " + string.Join(",", datesPlayed));
            return;
        }

        datesPlayed.Add(dateString);
        // A single date is always a valid streak, so there is nothing to trim.
        if (datesPlayed.Count == 1)
        {
            return;
        }

        var dateTimes = GetDatesPlayedAsDateTimes();
        Log.Verbose(LogGroups.Compendium, "Completed Daily Challenge - checking streak using dates: " + string.Join(",", dateTimes));
        // Drops every date before the most recent gap; for example, days 01, 02 and 04 become just
        // 04.
        ClearDatesIfStreakBroken(dateTimes);
    }

    /// <summary>
    /// Trims the streak when the player has missed the latest daily challenge, returning true only
    /// if dates were removed. It does nothing once unlocked or when no stored date parses.
    /// </summary>
    public bool ClearBrokenStreak()
    {
        if (IsUnlocked())
        {
            return false;
        }
        
        var dateTimes = GetDatesPlayedAsDateTimes();
        if (dateTimes.Count == 0)
        {
            return false;
        }
        
        System.DateTime cultureTimeStamp = LocalizationUtil.GetUtcFromCultureCalendar();
        if (cultureTimeStamp.Hour < 11) // Before hour 11 the most recent challenge is yesterday's, since the next challenge starts at hour 11.
        {
            cultureTimeStamp = cultureTimeStamp.AddDays(-1);
        }

        // The current challenge has already been played, so the streak is intact.
        if (dateTimes[dateTimes.Count - 1].Date == cultureTimeStamp.Date)
        {
            Log.Verbose(LogGroups.Compendium, "Skipping Daily Challenge streak check - current date is the same as the most recent date: " + string.Join(",", dateTimes));
            return false;
        }
        
        // Appends the current challenge date only to the local list, as a probe. If it is not
        // exactly one day after the last play, the gap makes every stored date removable. For
        // example, stored 03-01 and 03-02 with today 03-04 break at index 2, so both stored dates
        // are removed.
        dateTimes.Add(cultureTimeStamp.Date);

        Log.Verbose(LogGroups.Compendium, "Checking if Daily Challenge streak should be reset - using dates: " + string.Join(",", dateTimes));
        return ClearDatesIfStreakBroken(dateTimes);
    }

    /// <summary>
    /// Walks backward from the newest date to the first pair that is not exactly one day apart.
    /// lastDateIndex is the index of the later date in that pair, and that many entries are removed
    /// from the front of datesPlayed. With no gap, lastDateIndex stays -1 and nothing is removed.
    /// </summary>
    private bool ClearDatesIfStreakBroken(System.Collections.Generic.List<System.DateTime> dates)
    {
        bool changed = false;
        int lastDateIndex = -1;
        for (int i = dates.Count - 1; i > 0; i--)
        {
            System.DateTime nextDate = dates[i - 1].AddDays(1);
            if (nextDate != dates[i])
            {
                lastDateIndex = i;
                break;
            }
        }

        for (int i = 0; i < lastDateIndex; i++)
        {
            // Removes at index 0 each time, so the oldest entries go first and the newest run
            // survives.
            datesPlayed.RemoveAt(0);
            changed = true;
        }

        return changed;
    }

    private System.Collections.Generic.List<System.DateTime> GetDatesPlayedAsDateTimes()
    {
        var dateTimes = new System.Collections.Generic.List<System.DateTime>();
        foreach (string dateString in datesPlayed)
        {
            System.DateTime dateTime;
            // A string that fails to parse leaves the default value, which the check below skips.
            System.DateTime.TryParse(dateString, out dateTime);
            if (dateTime != default(System.DateTime))
            {
                dateTimes.Add(dateTime);
            }
        }

        return dateTimes;
    }
}

[System.Serializable]
public sealed class BattleModeUnlockedMasteryCriteria : UnlockedMasteryCriteriaBase
{
    protected override string instructionsKey => "MasteryFrameUnlockCriteria_BattleMode";

    [SerializeField] private int battleModeWins;

    protected override int GetTargetUnlockCount()
    {
        return 5;
    }

    protected override int GetCurrentCount()
    {
        return battleModeWins;
    }

    public override void UpdateStatus(RunAggregateData runAggregateData, System.DateTime challengeStartTime = default(System.DateTime))
    {
        // Counts only battle-mode runs and only until unlocked; losses leave the count unchanged.
        if (IsUnlocked() || !runAggregateData.IsBattleMode())
        {
            return;
        }

        if (runAggregateData.GetVictory())
        {
            ++battleModeWins;
        }
    }
}

[System.Serializable]
public sealed class MaxCovenantWinUnlockedMasteryCriteria : UnlockedMasteryCriteriaBase
{
    protected override string instructionsKey => "MasteryFrameUnlockCriteria_MaxCovenant";

    [SerializeField] private int maxCovenantWins;

    protected override int GetTargetUnlockCount()
    {
        return 1;
    }

    protected override int GetCurrentCount()
    {
        return maxCovenantWins;
    }

    public override void UpdateStatus(RunAggregateData runAggregateData, System.DateTime challengeStartTime = default(System.DateTime))
    {
        if (IsUnlocked() || runAggregateData.GetRunTypeEnum() != RunType.Class)
        {
            return;
        }

        // Only a victorious class run at ascension level 25 or above counts, and one such win
        // unlocks the criterion.
        if (runAggregateData.GetVictory() && runAggregateData.GetAscensionLevel() >= 25)
        {
            ++maxCovenantWins;
        }
    }
}

[System.Serializable]
public sealed class SpChallengesWinUnlockedMasteryCriteria : UnlockedMasteryCriteriaBase
{
    protected override string instructionsKey => "MasteryFrameUnlockCriteria_SpChallenges";

    [SerializeField] private int spChallengeWins;

    protected override int GetTargetUnlockCount()
    {
        return 15;
    }

    protected override int GetCurrentCount()
    {
        return spChallengeWins;
    }

    public void CheckCompletedSpChallenges(System.Collections.Generic.List<string> completedSpChallenges)
    {
        // Overwrites rather than adds, so the count always equals the length of the list passed
        // in; 15 entries unlock it.
        spChallengeWins = completedSpChallenges.Count;
    }
}

[System.Serializable]
public sealed class AllClassesDefeatHellforgedBossUnlockedMasteryCriteria : UnlockedMasteryCriteriaBase
{
    protected override string instructionsKey => "MasteryFrameUnlockCriteria_AllClansDefeatHellforgedBoss";

    [SerializeField] private int numClanHellforgedBossDefeats;

    protected override int GetTargetUnlockCount()
    {
        return 6;
    }

    protected override int GetCurrentCount()
    {
        return numClanHellforgedBossDefeats;
    }
    
    public override void UpdateHellforgedStatus(HellforgedMetagameSaveData hellforgedMetagameSaveData)
    {
        // Replaced from save data on each call rather than accumulated; six defeats unlock it.
        numClanHellforgedBossDefeats = hellforgedMetagameSaveData.GetNumMainClassesDefeatedHellforgedBoss();
    }
}
