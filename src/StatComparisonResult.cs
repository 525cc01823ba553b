/*
 * Base class for comparing a current integer stat with a compare value. Subclasses supply the
 * friend name, the comparison type, the better-direction and the stat name. This class derives the
 * result type, the closeness ratio and the localized values.
 */
using UnityEngine;

public abstract class StatComparisonResult : IStatComparisonResult
{
    private int currentValue;
    private int compareValue;

    public abstract string GetCompareFriend();
    public abstract StatComparisonType GetComparisonType();
    public abstract bool HighValuesAreBetter();
    public abstract string GetStatName();
    
    public StatComparisonResult(int currentValue, int compareValue)
    {
        this.currentValue = currentValue;
        this.compareValue = compareValue;
    }

    /// <summary>
    /// The direction flips the verdict. With low values better, a current value of 90 against 120
    /// is Better. Equal values are always Same.
    /// </summary>
    public StatResultType GetResultType()
    {
        if (GetCurrentValue() > GetCompareValue())
        {
            return HighValuesAreBetter() ? StatResultType.Better : StatResultType.Worse;
        }

        if (GetCurrentValue() < GetCompareValue())
        {
            return HighValuesAreBetter() ? StatResultType.Worse : StatResultType.Better;
        }

        return StatResultType.Same;
    }
    
    public int GetCompareValue()
    {
        return compareValue;
    }

    public int GetCurrentValue()
    {
        return currentValue;
    }

    public string GetCompareValueLocalized()
    {
        return LocalizeValue(GetCompareValue());
    }

    public string GetCurrentValueLocalized()
    {
        return LocalizeValue(GetCurrentValue());
    }

    /// <summary>
    /// Subclasses override this for custom formatting; the default is a plain number.
    /// </summary>
    protected virtual string LocalizeValue(int value)
    {
        return LocalizationUtil.FormatNumber(value);
    }
    
    /// <summary>
    /// Gets the variation between the compare and current values as a percentage between 0 and 1,
    /// indicating how close those values are to one another.
    /// </summary>
    public float GetVariationPercent()
    {
        // For example, compare 80 and current 100 give 20/100 = 0.2. Both zero gives 0, which
        // avoids dividing by zero.
        var maxValue = Mathf.Max(compareValue, currentValue);
        return maxValue != 0 
            ? Mathf.Abs(compareValue - currentValue) / (float)maxValue 
            : 0;
    }
}
