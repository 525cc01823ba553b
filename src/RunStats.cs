/*
 * Holds one run's statistics as RunStat records, each identified by a type and an optional subtype
 * string. Each record only moves in its better direction, so setting a value keeps the best seen
 * rather than the latest. Other methods compare against an earlier RunStats to find new or
 * improved records, and Dedupe collapses duplicates to the best value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class RunStats
{
    [SerializeField]
    private List<RunStat> stats = new List<RunStat>();

    /// <summary>
    /// A null subType matches any subtype and returns the first record of that type in list order.
    /// </summary>
    public RunStat GetRunStat(RunStat.StatType statType, string subType = null)
    {
        return stats.Where(s => s.GetStatType() == statType && (subType == null || s.GetSubType() == subType)).FirstOrDefault();
    }

    /// <summary>
    /// A generated fallback is not stored, so repeated calls return fresh objects until
    /// SetRunStatValue adds one.
    /// </summary>
    public RunStat GetOrCreateRunStat(RunStat.StatType statType, string subType = null)
    {
        return GetRunStat(statType, subType) ?? RunStatFactory.Generate(statType, subType);
    }

    /// <summary>
    /// Returns 0 when no record exists.
    /// </summary>
    public int GetRunStatValue(RunStat.StatType statType, string subType = null)
    {
        return GetRunStat(statType, subType)?.GetValue() ?? 0;
    }

    /// <summary>
    /// A missing record is created and appended, then SetStat keeps the better value. For example,
    /// a higher-is-better stat at 10 set to 7 stays at 10.
    /// </summary>
    public void SetRunStatValue(RunStat.StatType statType, int value, string subType = null)
    {
        RunStat runStat = GetRunStat(statType, subType);
        if (runStat == null)
        {
            runStat = RunStatFactory.Generate(statType, subType);
            stats.Add(runStat);
        }

        runStat?.SetStat(value);
    }

    /// <summary>
    /// Reads, adds, then sets, so lower-is-better stats behave oddly. A missing one reads 0, so
    /// adding 5 stores min(int.MaxValue, 5) = 5; an existing 40 plus 2 stays at min(40, 42) = 40.
    /// </summary>
    public void IncrementRunStatValue(RunStat.StatType statType, int value, string subType = null)
    {
        SetRunStatValue(statType, GetRunStatValue(statType, subType) + value, subType);
    }

    //Return the RunStat objects that are new or changing after the specified RunStats
    public List<RunStat> GetStatsThatAreNewOrChanging(RunStats existingRunStats)
    {
        List<RunStat> newOrChangingRunStats = new List<RunStat>();

        // A null earlier set yields an empty list, not every stat.
        if (existingRunStats != null)
        {
            foreach (var runStat in stats)
            {
                var existingRunStat = existingRunStats.GetRunStat(runStat.GetStatType(), runStat.GetSubType());
                if (existingRunStat != null)
                {
                    // Only strict improvements in the record's better direction count; equal
                    // values are left out.
                    if (existingRunStat.IsValueChanging(runStat.GetValue()))
                    {
                        newOrChangingRunStats.Add(runStat);
                    }
                }
                else
                {
                    newOrChangingRunStats.Add(runStat);
                }
            }
        }
        return newOrChangingRunStats;
    }

    /// <summary>
    /// Every current stat gets a result, and stats missing from the earlier set are compared
    /// against 0; a null earlier set gives no results.
    /// </summary>
    public List<IStatComparisonResult> GetStatsForComparison(RunStats existingRunStats)
    {
        List<IStatComparisonResult> results = new List<IStatComparisonResult>();

        if (existingRunStats != null)
        {
            foreach (RunStat newRunStat in stats)
            {
                var existingRunStat = existingRunStats.GetRunStat(newRunStat.GetStatType(), newRunStat.GetSubType());
                results.Add(new RunStatComparisonResult(newRunStat, existingRunStat != null ? existingRunStat.GetValue() : 0));
            }
        }
        return results;
    }

    /// <summary>
    /// Groups by type and subtype. For each group with more than one entry, it keeps the best value
    /// and removes the rest; for example, higher-is-better values 3, 9 and 5 leave only 9.
    /// </summary>
    public void Dedupe()
    {
        IEnumerable<RunStat> rightList = stats.GroupBy(s => new { StatType = s.GetStatType(), SubType = s.GetSubType() }).Select(group => group.First());

        //If dedupe occurred, remove the duplicated elements from original list
        if (rightList.Count() != stats.Count())
        {
            foreach (var dedupedStat in rightList)
            {
                IEnumerable<RunStat> allMatchingStats = stats.Where(s => s.GetStatType() == dedupedStat.GetStatType() && s.GetSubType() == dedupedStat.GetSubType());

                if (allMatchingStats.Count() != 1)
                {
                    if (dedupedStat.HighValuesAreBetter())
                    {
                        RemoveStats(allMatchingStats.OrderByDescending(s => s.GetValue()).Skip(1));
                    }
                    else
                    {
                        RemoveStats(allMatchingStats.OrderBy(s => s.GetValue()).Skip(1));
                    }
                }
            }
        }
    }

    private void RemoveStats(IEnumerable<RunStat> statsToRemove)
    {
        foreach(var stat in statsToRemove)
        {
            stats.Remove(stat);
        }
    }

    /// <summary>
    /// Builds new records with the right direction. Only SmallestDeck and FastestRunTimeWin are
    /// lower-is-better; every other type is higher-is-better.
    /// </summary>
    private static class RunStatFactory
    {
        public static RunStat Generate(RunStat.StatType statType, string subType = null)
        {
            RunStat runStat = null;

            switch (statType)
            {
                case RunStat.StatType.SmallestDeck:
                case RunStat.StatType.FastestRunTimeWin:
                    runStat = new RunStat(false);
                    break;

                //Any stat not specified here defaults to High values are better
                case RunStat.StatType.CardsDrawn:
                case RunStat.StatType.HealingDone:
                case RunStat.StatType.EnemiesKilledFirstFloor:
                case RunStat.StatType.EnemiesKilledTopFloor:
                case RunStat.StatType.EnemiesKilledByPyre:
                case RunStat.StatType.PyreHealingDone:
                case RunStat.StatType.FoodUnitsEaten:
                case RunStat.StatType.EmberSpentOnXCard:
                case RunStat.StatType.UnitsBumped:
                case RunStat.StatType.GoldEarned:
                case RunStat.StatType.DamageTaken:
                case RunStat.StatType.LargestDeck:
                case RunStat.StatType.ImpsPlayed:
                case RunStat.StatType.DamageDone:
                case RunStat.StatType.MaxUnitDamageDone:
                case RunStat.StatType.MaxSpellDamageDone:
                case RunStat.StatType.StatusEffectApplied:
                case RunStat.StatType.StatusEffectsAppliedTotal:
                case RunStat.StatType.TriggerFired:
                default:
                    runStat = new RunStat(true);
                    break;
            }

            runStat.SetStatType(statType);
            runStat.SetSubType(subType);

            return runStat;
        }
    }
}

/// <summary>
/// A single statistic whose value only moves toward its better end.
/// </summary>
[Serializable]
public class RunStat
{
    [SerializeField]
    private bool highValuesAreBetter;

    [SerializeField]
    private StatType statType;

    [SerializeField]
    private string subType;

    [SerializeField]
    protected int value;

    public bool HighValuesAreBetter()
    {
        return highValuesAreBetter;
    }

    public int GetValue()
    {
        return value;
    }

    public StatType GetStatType()
    {
        return statType;
    }

    public void SetStatType(StatType statType)
    {
        this.statType = statType;
    }

    public string GetSubType()
    {
        return subType;
    }

    public void SetSubType(string subType)
    {
        this.subType = subType;
    }

    /// <summary>
    /// The start value sits at the worst end, 0 or int.MaxValue, so the first SetStat always takes
    /// the new value unless it is below 0 on a higher-is-better stat. HasValue treats that start
    /// value as empty.
    /// </summary>
    public RunStat(bool highValuesAreBetter)
    {
        this.highValuesAreBetter = highValuesAreBetter;
        this.value = highValuesAreBetter ? 0 : int.MaxValue;
    }

    public void SetStat(int newValue)
    {
        // Higher-is-better keeps the max, lower-is-better keeps the min.
        value = (highValuesAreBetter ? Mathf.Max(value, newValue) : Mathf.Min(value, newValue));
    }

    public bool IsValueChanging(int newValue)
    {
        return highValuesAreBetter ? newValue > value : newValue < value;
    }

    public bool HasValue()
    {
        return highValuesAreBetter ? value != 0 : value != int.MaxValue;
    }

    /// <summary>
    /// The localized text for key "StatType_&lt;name&gt;" is used as a format string, filled with
    /// the status effect name or the trigger keyword for the subtyped types. A trigger subtype that
    /// fails to parse returns the unfilled string.
    /// </summary>
    public string GetLocalizedStatType()
    {
        string locKey = "StatType_" + statType.ToString();
        string formatString = LocalizationExtensions.Localize(locKey);

        if(statType == StatType.StatusEffectApplied)
        {
            return string.Format(formatString, StatusEffectManager.GetLocalizedName(subType, 1, false, true));
        }
        if (statType == StatType.TriggerFired)
        {
            CharacterTriggerData.Trigger trigger;

            if (Enum.TryParse<CharacterTriggerData.Trigger>(subType, out trigger))
            {
                return string.Format(formatString, CharacterTriggerData.GetKeywordText(trigger));
            }
        }

        return formatString;
    }

    public string GetLocalizedValue()
    {
        return HasValue() ? LocalizeValue(value) : null;
    }

    /// <summary>
    /// FastestRunTimeWin is stored in seconds, so 3725 is formatted as a span of 1 hour, 2 minutes
    /// and 5 seconds; other types are formatted as plain numbers.
    /// </summary>
    public string LocalizeValue(int value)
    {
        switch (statType)
        {
            case StatType.FastestRunTimeWin:
                return LocalizationUtil.FormatTimeSpan(new TimeSpan(0, 0, value), true);

            default:
                return LocalizationUtil.FormatNumber(value);
        }
    }

    /// <summary>
    /// ImpsPlayed is set to 16, which leaves 15 unassigned, and the members after it continue from
    /// 17.
    /// </summary>
    public enum StatType
    {
        CardsDrawn,
        UnitsPlayed,
        HealingDone,
        EnemiesKilledFirstFloor,
        EnemiesKilledTopFloor,
        EnemiesKilledByPyre,
        PyreHealingDone,
        FoodUnitsEaten,
        EmberSpentOnXCard,
        UnitsBumped,
        GoldEarned,
        DamageTaken,
        SmallestDeck,
        LargestDeck,
        FastestRunTimeWin,
        ImpsPlayed = 16,
        DamageDone,
        MaxUnitDamageDone,
        MaxSpellDamageDone,
        StatusEffectApplied,
        StatusEffectsAppliedTotal,
        TriggerFired
    }
}
