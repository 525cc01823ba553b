/*
 * Global parameter manager for I2 Localization. It resolves a parameter first from the supplied
 * context, then from a keyword table of replacement strings whose replacement key is itself
 * localized with the same context. In dictionary mode the table is copied once at construction;
 * otherwise each lookup scans the current data. Register adds the handler to the manager list and
 * relocalizes everything.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using LansaLix;
using LansaLix.Logging;

public class LocalizationGlobalParameterHandler : ILocalizationParamsManager
{
	private ReplacementStringsData _replacementStringsData;

	private bool _useDict;

	private Dictionary<string, ReplacementStringData> _replacements = new Dictionary<string, ReplacementStringData>();

	public LocalizationGlobalParameterHandler(ReplacementStringsData replacementStringsData, bool useDict)
	{
		_useDict = useDict;
		_replacementStringsData = GameObjectUtil.OrNull(replacementStringsData);
		InitDict();
	}

	public static void Init()
	{
	}

	/// <summary>
	/// Does nothing when there is no data or when dictionary mode is off, leaving the dictionary
	/// empty.
	/// </summary>
	private void InitDict()
	{
		IEnumerable<ReplacementStringData> enumerable = _replacementStringsData?.GetReplacementStrings();
		if (enumerable == null || !_useDict)
		{
			return;
		}
		foreach (ReplacementStringData item in enumerable)
		{
			if (!_replacements.ContainsKey(item.Keyword))
			{
				_replacements.Add(item.Keyword, item);
			}
			else
			{
				Log.Warning(LogGroups.Localization, "Duplicate keyword in " + _replacementStringsData.name + ": " + item.Keyword);
			}
		}
	}

	public void Register()
	{
		// Registering twice has no effect; the first registration relocalizes everything so
		// existing texts pick up the parameters.
		if (!LocalizationManager.ParamManagers.Contains(this))
		{
			LocalizationManager.ParamManagers.Add(this);
			LocalizationManager.LocalizeAll(true);
		}
	}

	public void UnRegister()
	{
		LocalizationManager.ParamManagers.Remove(this);
	}

	public string GetParameterValue(string param, ILocalizationParameterContext context)
	{
		// A context value wins over a keyword of the same name; a null context goes straight to
		// the keyword table.
		string localizationParameterValue = context?.GetLocalizationParameterValue(param);
		if (localizationParameterValue != null)
		{
			return localizationParameterValue;
		}
		ReplacementStringData replacementStringData = LookupReplacement(param);
		if (replacementStringData != null)
		{
			// The replacement text may contain parameters of its own, which are resolved through
			// the same context.
			return replacementStringData.ReplacementTextKey.Localize(context);
		}
		return null;
	}

	public int? GetParameterPluralAmount(string param, ILocalizationParameterContext context)
	{
		// Plural amounts come only from the context; keyword replacements never supply one.
		int? localizationParameterPluralAmount = context?.GetLocalizationParameterPluralAmount(param);
		if (localizationParameterPluralAmount.HasValue)
		{
			return localizationParameterPluralAmount;
		}
		return null;
	}

	public ReplacementStringData LookupReplacement(string param)
	{
		if (_useDict)
		{
			// A dictionary miss leaves value null, so both branches return null when nothing is
			// found.
			_replacements.TryGetValue(param, out var value);
			return value;
		}
		IEnumerable<ReplacementStringData> enumerable = _replacementStringsData?.GetReplacementStrings();
		if (enumerable != null)
		{
			foreach (ReplacementStringData item in enumerable)
			{
				if (item.Keyword == param)
				{
					return item;
				}
			}
		}
		return null;
	}

	public ReplacementStringData LookupReplacementByTextKey(string textKey)
	{
		// Always a linear scan, even in dictionary mode, because the dictionary is keyed by
		// keyword and not by text key.
		IEnumerable<ReplacementStringData> enumerable = _replacementStringsData?.GetReplacementStrings();
		if (enumerable != null)
		{
			foreach (ReplacementStringData item in enumerable)
			{
				if (item.ReplacementTextKey == textKey)
				{
					return item;
				}
			}
		}
		return null;
	}

	public IEnumerable<ReplacementStringData> GetReplacementStrings()
	{
		return _replacementStringsData?.GetReplacementStrings();
	}
}
