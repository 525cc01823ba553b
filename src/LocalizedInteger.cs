/*
 * Two parameter contexts that supply integers to localized text. Each answers a parameter name
 * with a display string and a plural amount, or with null when the name is not its own.
 * LocalizedInteger holds one value under codeint0, and its display text may differ from its plural
 * amount. LocalizedIntegers holds a list indexed by the digits after codeint.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using LansaLix.Logging;

public class LocalizedInteger : ILocalizationParameterContext
{

    private string _valueString;
    private int _valuePlural;

    public LocalizedInteger(string valueString, int valuePlural)
    {
        _valueString = valueString;
        _valuePlural = valuePlural;
    }

    /// <summary>
    /// The display text is the plain ToString() of the value, so both lookups describe the same
    /// number.
    /// </summary>
    public LocalizedInteger(int value) : this(value.ToString(), value)
    {
    }

    public LocalizedInteger(int valueString, int valuePlural) : this(valueString.ToString(), valuePlural)
    {
    }


    public string GetLocalizationParameterValue(string param)
    {
        if (!DoesParamMatch(param))
        {
            return null;
        }

        return _valueString;
    }

    public int? GetLocalizationParameterPluralAmount(string param)
    {
        if (!DoesParamMatch(param))
        {
            return null;
        }

        return _valuePlural;
    }

    private bool DoesParamMatch(string param)
    {
        // Only codeint0 matches, ignoring case. Any other name makes both getters return null.
        return "codeint0".Equals(param, StringComparison.OrdinalIgnoreCase);
    }
}

public class LocalizedIntegers : ILocalizationParameterContext
{
    private List<int> _values;

    public LocalizedIntegers(params int[] values)
    {
        _values = new List<int>(values);
    }

    public LocalizedIntegers(IReadOnlyCollection<int> values)
    {
        _values = new List<int>(values);
    }

    public string GetLocalizationParameterValue(string param)
    {
        // The display string is built from the plural amount. For example, codeint1 over values
        // {5, 12} yields "12" and 12.
        int? amount = GetLocalizationParameterPluralAmount(param);
        if (amount == null)
        {
            return null;
        }

        return $"{amount}";
    }

    public int? GetLocalizationParameterPluralAmount(string param)
    {
        const string prefix = "codeint";
        // Lowercasing makes the prefix check and the later parse case-insensitive.
        param = param.ToLowerInvariant();
        if (!param.StartsWith(prefix))
        {
            return null;
        }

        var numberString = param.Substring(prefix.Length);

        // A name like "codeint" or "codeintx" fails to parse, so it logs an error and returns
        // null.
        if (!int.TryParse(numberString, out int index))
        {
            Log.Error(LogGroups.Localization, $"LocalizedIntegers.GetLocalizationParameterValue: Failed to parse [{param}] number");
            return null;
        }

        // An index below zero or past the end logs an error and returns null.
        if (index < 0 || index >= _values.Count)
        {
            Log.Error(LogGroups.Localization, $"LocalizedIntegers.GetLocalizationParameterValue: Parsesd index [{index}] is out of range [{_values.Count}]");
            return null;
        }

        return _values[index];
    }
}
