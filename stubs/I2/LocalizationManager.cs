// Stand-in for I2 Localization (I2.Loc.LocalizationManager): the current language, the language sources
// and translation of terms with their {[PARAM]} parameters and [i2p_X] plural forms; applying the parameters
// also applies the game's LocalizationUtil.ApplyTranslationReplacements.
// A term that no source has translates to an empty string (as LocalizeEnglish and GetEnglishTranslation
// in the game treat a missing term); TryGetTranslation answers false for it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace I2.Loc
{
	public delegate void OnLocalizeCallback();

	public static class LocalizationManager
	{
		/// <summary>The language sources; the game reads index 0 (main terms) and 1 (Ink story terms).</summary>
		public static List<LanguageSourceData> Sources = new List<LanguageSourceData>();

		/// <summary>Global parameter providers, asked in order for each {[PARAM]}.</summary>
		public static List<ILocalizationParamsManager> ParamManagers = new List<ILocalizationParamsManager>();

		/// <summary>When a term lacks the current language and falls back to another, wrap it as "French&gt;&gt;text&lt;&lt;".</summary>
		public static bool WrapUntranslatedText { get; set; }

		/// <summary>Raised by LocalizeAll (and so by every language change).</summary>
		public static event OnLocalizeCallback OnLocalizeEvent;

		/// <summary>Number of sources the game expects: the main one and the Ink one.</summary>
		private const int GameSourceCount = 2;

		private static bool _initialized;
		private static string _currentLanguage = string.Empty;
		private static string _currentLanguageCode = string.Empty;
		private static CultureInfo _currentCulture = CultureInfo.InvariantCulture;

		public static string CurrentLanguage
		{
			get
			{
				InitializeIfNeeded();
				return _currentLanguage;
			}
			set
			{
				InitializeIfNeeded();
				string supported = GetSupportedLanguage(value);
				if (!string.IsNullOrEmpty(supported) && supported != _currentLanguage)
				{
					SetLanguageAndCode(supported, GetLanguageCode(supported));
				}
			}
		}

		public static string CurrentLanguageCode
		{
			get
			{
				InitializeIfNeeded();
				return _currentLanguageCode;
			}
			set
			{
				InitializeIfNeeded();
				if (_currentLanguageCode == value)
				{
					return;
				}
				string language = GetLanguageFromCode(value);
				if (!string.IsNullOrEmpty(language))
				{
					SetLanguageAndCode(language, value);
				}
			}
		}

		public static CultureInfo CurrentCulture
		{
			get
			{
				InitializeIfNeeded();
				return _currentCulture;
			}
		}

		/// <summary>Registers the sources (when none yet) and, while no language is chosen, picks the start-up
		/// language: the device language when a source has it, else the first enabled language.</summary>
		public static void InitializeIfNeeded()
		{
			if (!_initialized)
			{
				_initialized = true;
				if (Sources.Count == 0)
				{
					UpdateSources();
				}
			}
			if (string.IsNullOrEmpty(_currentLanguage))
			{
				string language = GetSupportedLanguage(GetCurrentDeviceLanguage());
				if (string.IsNullOrEmpty(language))
				{
					language = FirstEnabledLanguage();
				}
				if (!string.IsNullOrEmpty(language))
				{
					SetLanguageAndCode(language, GetLanguageCode(language), false);
				}
			}
		}

		/// <summary>The game's sources are Unity assets that are not part of the code: one empty in-memory source
		/// is registered for each missing one (main, then Ink), to be filled by the code or a test.</summary>
		public static void UpdateSources()
		{
			while (Sources.Count < GameSourceCount)
			{
				Sources.Add(new LanguageSourceData());
			}
		}

		private static string FirstEnabledLanguage()
		{
			foreach (LanguageSourceData source in Sources)
			{
				foreach (LanguageData language in source.mLanguages)
				{
					if (language.IsEnabled())
					{
						return language.Name;
					}
				}
			}
			return string.Empty;
		}

		private static void SetLanguageAndCode(string language, string code, bool localize = true)
		{
			_currentLanguage = language ?? string.Empty;
			_currentLanguageCode = code ?? string.Empty;
			_currentCulture = GetCulture(_currentLanguageCode);
			if (localize)
			{
				LocalizeAll(true);
			}
		}

		private static CultureInfo GetCulture(string code)
		{
			if (string.IsNullOrEmpty(code))
			{
				return CultureInfo.InvariantCulture;
			}
			try
			{
				return CultureInfo.GetCultureInfo(code);
			}
			catch (CultureNotFoundException)
			{
				return CultureInfo.InvariantCulture;
			}
		}

		/// <summary>Asks everything shown to localize again: raises OnLocalizeEvent.</summary>
		public static void LocalizeAll(bool Force = false)
		{
			OnLocalizeCallback handler = OnLocalizeEvent;
			if (handler != null)
			{
				handler();
			}
		}

		/// <summary>The device's language as an English name ("French"), from the system's UI culture.</summary>
		public static string GetCurrentDeviceLanguage(bool force = false)
		{
			CultureInfo culture = CultureInfo.CurrentUICulture;
			string name = culture == null || string.IsNullOrEmpty(culture.Name) ? "English" : culture.EnglishName;
			return LanguageSourceData.BaseLanguageName(name);
		}

		/// <summary>The sources' language that matches the name, exactly or by base name ("English (Canada)"
		/// and "English"); empty when none. Disabled languages do not count.</summary>
		public static string GetSupportedLanguage(string Language, bool ignoreSystemLanguage = false)
		{
			if (string.IsNullOrEmpty(Language))
			{
				return string.Empty;
			}
			foreach (LanguageSourceData source in Sources)
			{
				int index = source.GetLanguageIndex(Language, false, true);
				if (index >= 0 && source.mLanguages[index].IsEnabled())
				{
					return source.mLanguages[index].Name;
				}
			}
			foreach (LanguageSourceData source in Sources)
			{
				int index = source.GetLanguageIndex(Language, true, true);
				if (index >= 0 && source.mLanguages[index].IsEnabled())
				{
					return source.mLanguages[index].Name;
				}
			}
			return string.Empty;
		}

		/// <summary>The code the sources give the language; empty when none has it.</summary>
		public static string GetLanguageCode(string Language)
		{
			foreach (LanguageSourceData source in Sources)
			{
				int index = source.GetLanguageIndex(Language, true, true);
				if (index >= 0)
				{
					return source.mLanguages[index].Code ?? string.Empty;
				}
			}
			return string.Empty;
		}

		private static string GetLanguageFromCode(string code)
		{
			if (string.IsNullOrEmpty(code))
			{
				return string.Empty;
			}
			foreach (LanguageSourceData source in Sources)
			{
				foreach (LanguageData language in source.mLanguages)
				{
					if (string.Equals(language.Code, code, StringComparison.OrdinalIgnoreCase))
					{
						return language.Name;
					}
				}
			}
			return string.Empty;
		}

		public static TermData GetTermData(string term)
		{
			InitializeIfNeeded();
			foreach (LanguageSourceData source in Sources)
			{
				TermData data = source.GetTermData(term);
				if (data != null)
				{
					return data;
				}
			}
			return null;
		}

		/// <summary>True when a source has the term with a translation in some language.</summary>
		public static bool IsTranslatableTerm(string term)
		{
			TermData data = GetTermData(term);
			if (data == null || data.Languages == null)
			{
				return false;
			}
			foreach (string text in data.Languages)
			{
				if (!string.IsNullOrEmpty(text))
				{
					return true;
				}
			}
			return false;
		}

		/// <param name="override">Apply the localization parameters (and plural forms) to the text.</param>
		public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool allowLocalizationParameters = true, bool @override = false, GameObject localParametersRoot = null, string overrideLanguage = null, ILocalizationParameterContext context = null)
		{
			string translation;
			TryGetTranslation(Term, out translation, FixForRTL, maxLineLengthForRTL, allowLocalizationParameters, @override, localParametersRoot, overrideLanguage, context);
			return translation ?? string.Empty;
		}

		/// <summary>The term's text in the current (or override) language; false, with null, when no source has the term.
		/// A term without text in that language gives the first language's text that exists (wrapped as
		/// "French&gt;&gt;text&lt;&lt;" when WrapUntranslatedText).</summary>
		public static bool TryGetTranslation(string Term, out string Translation, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool allowLocalizationParameters = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null, ILocalizationParameterContext context = null)
		{
			Translation = null;
			if (string.IsNullOrEmpty(Term))
			{
				return false;
			}
			InitializeIfNeeded();
			string language = string.IsNullOrEmpty(overrideLanguage) ? _currentLanguage : overrideLanguage;
			foreach (LanguageSourceData source in Sources)
			{
				bool fellBack;
				if (source.TryGetTranslation(Term, language, out Translation, out fellBack))
				{
					if (applyParameters)
					{
						ApplyLocalizationParams(ref Translation, localParametersRoot, context, allowLocalizationParameters, language);
					}
					if (fellBack && WrapUntranslatedText)
					{
						Translation = language + ">>" + Translation + "<<";
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>Fills the {[PARAM]} (or {[#PARAM]}) tokens from the parameter providers and the context, and
		/// keeps only the [i2p_X] plural form that the first parameter with an amount selects. Tokens nobody
		/// answers stay as they are. With allowLocalizedParameters, a value that is itself a term is translated.</summary>
		public static bool ApplyLocalizationParams(ref string translation, GameObject root, ILocalizationParameterContext context, bool allowLocalizedParameters = true)
		{
			return ApplyLocalizationParams(ref translation, root, context, allowLocalizedParameters, CurrentLanguage);
		}

		private static bool ApplyLocalizationParams(ref string translation, GameObject root, ILocalizationParameterContext context, bool allowLocalizedParameters, string language)
		{
			if (string.IsNullOrEmpty(translation))
			{
				return false;
			}
			string original = translation;
			if (translation.IndexOf("[i2p_", StringComparison.OrdinalIgnoreCase) >= 0)
			{
				int? amount = null;
				foreach (string param in FindParams(translation))
				{
					amount = GetPluralAmount(param, context);
					if (amount.HasValue)
					{
						break;
					}
				}
				string code = GetLanguageCode(language);
				ePluralType form = amount.HasValue ? GoogleLanguages.GetPluralType(code, amount.Value) : ePluralType.Plural;
				translation = SelectPluralForm(translation, form);
			}
			// As the package does for the game: the game's replacement step, on the chosen form (its [i2p_X]
			// tags are brackets too) and before the parameters, so that a [Keyword] becomes a {[Keyword]} to fill.
			LocalizationUtil.ApplyTranslationReplacements(ref translation);
			StringBuilder result = new StringBuilder(translation.Length);
			int index = 0;
			while (index < translation.Length)
			{
				int start = translation.IndexOf("{[", index, StringComparison.Ordinal);
				int end = start < 0 ? -1 : translation.IndexOf("]}", start + 2, StringComparison.Ordinal);
				if (start < 0 || end < 0)
				{
					result.Append(translation, index, translation.Length - index);
					break;
				}
				int nested = translation.IndexOf("{[", start + 2, StringComparison.Ordinal);
				if (nested >= 0 && nested < end)
				{
					// "{[a{[b]}": only the inner token is a parameter.
					result.Append(translation, index, nested - index);
					index = nested;
					continue;
				}
				result.Append(translation, index, start - index);
				string param = ParamName(translation, start, end);
				string value = GetParamValue(param, context);
				if (value == null)
				{
					result.Append(translation, start, end + 2 - start);
				}
				else
				{
					if (allowLocalizedParameters && GetTermData(value) != null)
					{
						string localized;
						if (TryGetTranslation(value, out localized, true, 0, false, false, null, language, null) && !string.IsNullOrEmpty(localized))
						{
							value = localized;
						}
					}
					result.Append(value);
				}
				index = end + 2;
			}
			translation = result.ToString();
			return translation != original;
		}

		private static string ParamName(string text, int start, int end)
		{
			int offset = start + 2 < end && text[start + 2] == '#' ? 3 : 2;
			return text.Substring(start + offset, end - start - offset);
		}

		private static IEnumerable<string> FindParams(string text)
		{
			int index = 0;
			while (true)
			{
				int start = text.IndexOf("{[", index, StringComparison.Ordinal);
				if (start < 0)
				{
					yield break;
				}
				int end = text.IndexOf("]}", start + 2, StringComparison.Ordinal);
				if (end < 0)
				{
					yield break;
				}
				int nested = text.IndexOf("{[", start + 2, StringComparison.Ordinal);
				if (nested >= 0 && nested < end)
				{
					index = nested;
					continue;
				}
				yield return ParamName(text, start, end);
				index = end + 2;
			}
		}

		private static string GetParamValue(string param, ILocalizationParameterContext context)
		{
			foreach (ILocalizationParamsManager manager in ParamManagers.ToArray())
			{
				string value = manager.GetParameterValue(param, context);
				if (value != null)
				{
					return value;
				}
			}
			return context != null ? context.GetLocalizationParameterValue(param) : null;
		}

		private static int? GetPluralAmount(string param, ILocalizationParameterContext context)
		{
			foreach (ILocalizationParamsManager manager in ParamManagers.ToArray())
			{
				int? amount = manager.GetParameterPluralAmount(param, context);
				if (amount.HasValue)
				{
					return amount;
				}
			}
			if (context != null)
			{
				int? amount = context.GetLocalizationParameterPluralAmount(param);
				if (amount.HasValue)
				{
					return amount;
				}
			}
			string value = GetParamValue(param, context);
			int number;
			if (value != null && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
			{
				return number;
			}
			return null;
		}

		/// <summary>"Main[i2p_One]one[i2p_Few]few": the text of the chosen form, or the main text (before the first
		/// tag, or an explicit [i2p_Plural]) when that form is absent or blank.</summary>
		private static string SelectPluralForm(string translation, ePluralType form)
		{
			List<KeyValuePair<string, int>> tags = new List<KeyValuePair<string, int>>();
			int search = 0;
			while (true)
			{
				int at = translation.IndexOf("[i2p_", search, StringComparison.OrdinalIgnoreCase);
				if (at < 0)
				{
					break;
				}
				int close = translation.IndexOf(']', at);
				if (close < 0)
				{
					break;
				}
				tags.Add(new KeyValuePair<string, int>(translation.Substring(at + 5, close - at - 5), at));
				search = close + 1;
			}
			string main = tags.Count == 0 ? translation : translation.Substring(0, tags[0].Value);
			string chosen = null;
			for (int i = 0; i < tags.Count; i++)
			{
				int textStart = translation.IndexOf(']', tags[i].Value) + 1;
				int textEnd = i + 1 < tags.Count ? tags[i + 1].Value : translation.Length;
				string text = translation.Substring(textStart, textEnd - textStart);
				if (string.Equals(tags[i].Key, ePluralType.Plural.ToString(), StringComparison.OrdinalIgnoreCase) && main.Length == 0)
				{
					main = text;
				}
				if (string.Equals(tags[i].Key, form.ToString(), StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(text))
				{
					chosen = text;
				}
			}
			return chosen ?? main;
		}
	}
}
