/*
 * String and TermData extension helpers over I2 Localization. They translate keys with an optional
 * parameter context, map ink English text to keys, read English translations and choose
 * platform-specific keys.
 */
using I2.Loc;
using JetBrains.Annotations;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

public static class LocalizationExtensions
{
	[JetBrains.Annotations.PublicAPI]
	[Pure]
	public static string Localize(this string key, ILocalizationParameterContext context = null)
	{
		// Applies right-to-left fixing and localization parameters, resolved through the given
		// context.
		return LocalizationManager.GetTranslation(key, FixForRTL: true, 0, allowLocalizationParameters: true, @override: true, null, null, context);
	}

	[Pure]
	[PublicAPI]
	public static string LocalizeInk(this string englishText, ILocalizationParameterContext context)
	{
		// With ink localization off, the English text is shown as is, but its parameters are still
		// filled in from the context.
		if (!LocalizationUtil.IsInkLocalizationTurnedOn())
		{
			string text = englishText;
			LocalizationManager.ApplyLocalizationParams(ref text, (GameObject)null, context, true);
			return text;
		}
		// Text that should not be localized is returned untouched, with its parameters left
		// unfilled.
		if (!LocalizationUtil.ShouldLocalizeInkText(englishText))
		{
			return englishText;
		}
		string inkKey = LocalizationUtil.GetInkKey(englishText);
		if (inkKey == LocalizationUtil.InkNullKey)
		{
			// A missing key is logged, and the text is wrapped as KEY>>...<< so it stands out on
			// screen.
			Log.Error(LogGroups.Localization, "LocalizeInk: English text not found: " + englishText);
			return "KEY>>" + englishText + "<<";
		}
		return inkKey.Localize(context);
	}

	[PublicAPI]
	[Pure]
	public static bool HasTranslation(this string key)
	{
		return LocalizationManager.IsTranslatableTerm(key);
	}

	[PublicAPI]
	public static string LocalizeEnglish(this string key, bool applyParameters = true, ILocalizationParameterContext context = null)
	{
		TermData termData = LocalizationManager.GetTermData(key);
		// An unknown key gives an empty string instead of null.
		if (termData == null)
		{
			return string.Empty;
		}
		return termData.GetEnglishTranslation(applyParameters, context);
	}

	public static int GetEnglishIdx(this TermData termData)
	{
		return LocalizationUtil.GetLanguageSource(termData.Term).GetLanguageIndex(LocalizationUtil.EnglishLanguage, AllowCategoryMistmatch: false, DontAddNewLanguage: false);
	}

	public static string GetEnglishTranslation(this TermData termData, bool applyParameters = true, ILocalizationParameterContext context = null)
	{
		if (termData == null)
		{
			return string.Empty;
		}
		// Forces the English language; a failed lookup also yields an empty string.
		if (!LocalizationManager.TryGetTranslation(termData.Term, out var translation, FixForRTL: true, 0, allowLocalizationParameters: true, applyParameters, null, LocalizationUtil.EnglishLanguage, context))
		{
			return string.Empty;
		}
		return translation;
	}

	public static bool Rename(this TermData termData, string termNew)
	{
		return LocalizationUtil.GetLanguageSource(termData.Term).RenameTerm(termData, termNew);
	}

	public static string GetLocKeyForPlatform(this string key)
	{
		// With platform name P, key "quit" becomes "quit_P", which is used only if it has a
		// translation; otherwise the plain key is returned. A null PlatformServices makes the
		// candidate "quit_".
		string key2 = key + "_" + AppManager.PlatformServices?.GetPlatformName();
		if (!HasTranslation(key2))
		{
			return key;
		}
		return key2;
	}
}
