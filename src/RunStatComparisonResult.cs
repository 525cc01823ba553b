/*
 * Wraps a local run stat as a Local comparison against an earlier value. The better-direction,
 * name and value formatting all come from that stat, and there is no friend name.
 */
using UnityEngine;

public class RunStatComparisonResult : StatComparisonResult
{
    private RunStat runStat;

    /// <summary>
    /// The current value is read from the stat once, at construction.
    /// </summary>
    public RunStatComparisonResult(RunStat runStat, int compareValue) : base(runStat.GetValue(), compareValue)
    {
        this.runStat = runStat;
    }

    public override string GetCompareFriend()
    {
        return string.Empty;
    }

    public override StatComparisonType GetComparisonType()
    {
        return StatComparisonType.Local;
    }

    public override bool HighValuesAreBetter()
    {
        return runStat.HighValuesAreBetter();
    }

    public override string GetStatName()
    {
        return runStat.GetLocalizedStatType();
    }

    protected override string LocalizeValue(int value)
    {
        return runStat.LocalizeValue(value);
    }
}
