// Stand-in for I2 Localization (I2.Loc.GoogleLanguages): language codes and the plural rules (CLDR
// cardinal categories) of the languages a game like this ships in, from a small table.
using System;
using System.Collections.Generic;

namespace I2.Loc
{
	public static class GoogleLanguages
	{
		private enum PluralRule
		{
			/// <summary>Only the main form (Chinese, Japanese, Korean...).</summary>
			Other,
			/// <summary>One for 1 (English, German, Spanish...).</summary>
			One,
			/// <summary>One for 0 and 1 (French, Brazilian Portuguese).</summary>
			ZeroOne,
			/// <summary>One, Few, Many (Russian, Ukrainian).</summary>
			Slavic,
			/// <summary>One for 1, Few and Many (Polish).</summary>
			Polish,
			/// <summary>One for 1, Few for 2-4 (Czech, Slovak).</summary>
			Czech
		}

		private static readonly Dictionary<string, string> NamesToCodes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			{ "English", "en" },
			{ "French", "fr" },
			{ "German", "de" },
			{ "Spanish", "es" },
			{ "Italian", "it" },
			{ "Portuguese", "pt" },
			{ "Portuguese (Brazil)", "pt-BR" },
			{ "Russian", "ru" },
			{ "Ukrainian", "uk" },
			{ "Polish", "pl" },
			{ "Czech", "cs" },
			{ "Turkish", "tr" },
			{ "Japanese", "ja" },
			{ "Korean", "ko" },
			{ "Chinese", "zh" },
			{ "Chinese (Simplified)", "zh-CN" },
			{ "Chinese (Traditional)", "zh-TW" }
		};

		private static PluralRule RuleFor(string languageCode)
		{
			string code = (languageCode ?? string.Empty).Trim().ToLowerInvariant().Replace('_', '-');
			int dash = code.IndexOf('-');
			string baseCode = dash < 0 ? code : code.Substring(0, dash);
			switch (baseCode)
			{
				case "fr":
					return PluralRule.ZeroOne;
				case "pt":
					return code == "pt-pt" ? PluralRule.One : PluralRule.ZeroOne;
				case "ru":
				case "uk":
				case "be":
					return PluralRule.Slavic;
				case "pl":
					return PluralRule.Polish;
				case "cs":
				case "sk":
					return PluralRule.Czech;
				case "ja":
				case "ko":
				case "zh":
				case "th":
				case "vi":
				case "id":
					return PluralRule.Other;
				default:
					return PluralRule.One;
			}
		}

		/// <summary>The code of a language name ("French" gives "fr"); empty when unknown.</summary>
		public static string GetLanguageCode(string Filter)
		{
			if (string.IsNullOrEmpty(Filter))
			{
				return string.Empty;
			}
			string code;
			if (NamesToCodes.TryGetValue(Filter.Trim(), out code) || NamesToCodes.TryGetValue(LanguageSourceData.BaseLanguageName(Filter), out code))
			{
				return code;
			}
			return string.Empty;
		}

		/// <summary>The plural form a language uses for the amount n.</summary>
		public static ePluralType GetPluralType(string langCode, int n)
		{
			int abs = Math.Abs(n);
			int mod10 = abs % 10;
			int mod100 = abs % 100;
			switch (RuleFor(langCode))
			{
				case PluralRule.Other:
					return ePluralType.Plural;
				case PluralRule.ZeroOne:
					return abs <= 1 ? ePluralType.One : ePluralType.Plural;
				case PluralRule.Slavic:
					if (mod10 == 1 && mod100 != 11)
					{
						return ePluralType.One;
					}
					if (mod10 >= 2 && mod10 <= 4 && (mod100 < 12 || mod100 > 14))
					{
						return ePluralType.Few;
					}
					return ePluralType.Many;
				case PluralRule.Polish:
					if (abs == 1)
					{
						return ePluralType.One;
					}
					if (mod10 >= 2 && mod10 <= 4 && (mod100 < 12 || mod100 > 14))
					{
						return ePluralType.Few;
					}
					return ePluralType.Many;
				case PluralRule.Czech:
					if (abs == 1)
					{
						return ePluralType.One;
					}
					return abs >= 2 && abs <= 4 ? ePluralType.Few : ePluralType.Plural;
				default:
					return abs == 1 ? ePluralType.One : ePluralType.Plural;
			}
		}

		/// <summary>Whether the language uses the plural form named pluralType ("One", "Few"...); every language uses "Plural".</summary>
		public static bool LanguageHasPluralType(string langCode, string pluralType)
		{
			ePluralType type;
			if (!Enum.TryParse(pluralType, true, out type))
			{
				return false;
			}
			if (type == ePluralType.Plural)
			{
				return true;
			}
			switch (RuleFor(langCode))
			{
				case PluralRule.Other:
					return false;
				case PluralRule.One:
				case PluralRule.ZeroOne:
					return type == ePluralType.One;
				case PluralRule.Slavic:
				case PluralRule.Polish:
					return type == ePluralType.One || type == ePluralType.Few || type == ePluralType.Many;
				case PluralRule.Czech:
					return type == ePluralType.One || type == ePluralType.Few;
				default:
					return false;
			}
		}
	}
}
