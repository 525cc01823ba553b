using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using I2.Loc;
using LansaLix;
using LansaLix.Logging;

/// <summary>
/// Helpers for accessing the I2 language sources, managing terms and formatting localized text
/// </summary>
public static class LocalizationUtil
{
	private static InkLocalizationHelper _inkHelper;

	/// <summary>
	/// How generated text is displayed
	/// </summary>
	public enum GeneratedTextDisplayType
	{
		Show, //< Leave alone, to help identify we are showing raw terms and such in the UI
		Wrap, //< Wrap the text in markup to help identify when the localization is missing
		Hide, //< Replace the entire text with an empty string for this mode
	}

	public static GeneratedTextDisplayType GeneratedTextDisplay { get; set; } = GeneratedTextDisplayType.Wrap; // Accessible from debug console/testing tools

	public static readonly string EnglishLanguage = "English";
	public static readonly string InkKeyPrefix = "InkLoc-";
	public static readonly string NullKey = "EmptyString-0000000000000000-00000000000000000000000000000000-v2"; // <empty string>
	public static readonly string InkNullKey = $"{InkKeyPrefix}0000";
	public static readonly string LanguageNameKeyPrefix = "LanguageName_"; // Key format for the current language
	public static readonly string PluralParamUnknown = "PluralParamUnknown";
	public static readonly string PluralParamNot = "PluralParamNot";
	public static readonly string HalfLineBreak = "<size=50%><br><br></size>";
	public static readonly string SpreadsheetExportNotApplicablePlural = "----------";
	public static readonly int MainSourceIndex = 0;
	public static readonly int InkSourceIndex = 1;
	public static readonly Regex RegexInvalidKeyChars = new Regex(@"[\[\]\s]");
	
	public static string CurrentLanguage => LocalizationManager.CurrentLanguage;
	public static string CurrentLanguageCode => LocalizationManager.CurrentLanguageCode;
	public static CultureInfo CurrentCulture => LocalizationManager.CurrentCulture;

	//--------------------------------------------------------------------------
	// Language Source Access
		
	public static LanguageSourceData GetLanguageSource(string key)
	{
		Log.Assert(!string.IsNullOrWhiteSpace(key), LogGroups.Tools);
		
		// Keys starting with the Ink prefix live in the Ink source and every other key goes to the
		// main source, so a new key's prefix decides where AddTerm puts it.
		if (!IsInkKeyFormat(key))
		{
			return GetMainLanguageSource();
		}
		else
		{
			return GetInkLanguageSource();
		}
	}
	
	public static LanguageSourceData GetMainLanguageSource()
	{
		InitLanguageSources();
		
		return LocalizationManager.Sources[MainSourceIndex];
	}
	
	public static LanguageSourceData GetInkLanguageSource()
	{
		InitLanguageSources();
		
		return LocalizationManager.Sources[InkSourceIndex];
	}
	
	private static void InitLanguageSources()
	{
		// Sources are filled only while the list is empty. After that the fixed indices 0 (main)
		// and 1 (Ink) are assumed to exist, so a project with only one source would fail on the
		// Ink index.
		if (LocalizationManager.Sources.Count == 0)
		{
			// Populate sources first time this is called; works with editor scene/prefab changes while I2 asset not setup manually (no need for I2.ResLocTermSources region in Project Settings)
			LocalizationManager.UpdateSources();
		}
	}
	
	//--------------------------------------------------------------------------
	// Term management
	
	/// <summary>
	/// Rename an existing term, or add a new term to the matching language source
	/// keyOld can be null or empty string to add an entry
	/// </summary>
	public static TermData RenameOrAddEntry(string keyOld, string keyNew)
	{
		// A whitespace or missing old key falls through to adding keyNew as a new term. If keyOld
		// names no existing term, nothing is renamed and a fresh term is created instead.
		var td = !string.IsNullOrWhiteSpace(keyOld) ? LocalizationManager.GetTermData(keyOld) : null;

		if (td!=null)
		{
			td.Rename(keyNew);
		}
		else
		{
			td = GetLanguageSource(keyNew).AddTerm(keyNew);
		}

		return td;
	}

#region Localized String Processing

	/// <summary>
	/// Determine whether or not <see cref="GeneratedTextDisplay"/> is set to the show the generated text.
	/// </summary>
	/// <returns>True if the generate text is show (the terms or raw format), False if it should be replaced.</returns>
	public static bool ShouldShowGeneratedText()
	{
		return GeneratedTextDisplay != GeneratedTextDisplayType.Hide;
	}

	/// <summary>
	/// Process raw generated text (not key) to be displayed, based on markup and <see cref="GeneratedTextDisplay"/>.
	/// This is for replacing dynamic-only substituted tokens.
	/// </summary>
	public static string ProcessGeneratedText(string generatedText)
	{
		switch (GeneratedTextDisplay)
		{
			case GeneratedTextDisplayType.Show:
				// Leave content as-is
				break;
			case GeneratedTextDisplayType.Wrap:
				if (!generatedText.IsNullOrEmpty())
				{
					generatedText = $"GEN-{generatedText}-GEN";
				}
				break;
			case GeneratedTextDisplayType.Hide:
				generatedText = string.Empty;
				break;
		}

		return generatedText;
	}
	
	public static void ApplyTranslationReplacements(ref string translation)
	{
		// Note: LanguageSourceData includes global translation replacments (and {plural} tokens are highlighted with specific color as configured in I2 editor window)
		string cachedTranslation;
		
		// The cache is keyed by the raw input text. Its output depends on the current language's
		// nobreak setting and the current key bindings, so it is cleared when either one changes.
		if (_translationReplacementCache.TryGetValue(translation, out cachedTranslation))
		{
			translation = cachedTranslation;
			return;
		}
		
		string initialTranslation = translation;
		
		// {[SquareBracket]} are used as a tag used to differentiate between [ and ] token processing. 
		// This -- plain brackets -- is unique enough from other tags that we can put this in at the highest level
		translation = ReplacePlainBrackets(translation);
		
		translation = ReplaceKeyMappings(translation);
		
		if (ShouldInsertNobreaks())
		{
			// Keyword-then-number runs before number-then-keyword. For "{[Armor]} 3 {[Armor]}" the
			// first pass wraps the leading pair, and the second pass can still match "3 {[Armor]}"
			// inside it, so the nobr tags can nest.
			translation = _regexKeywordThenNumber.Replace(translation, "<nobr>$&</nobr>");
			translation = _regexNumberThenKeyword.Replace(translation, "<nobr>$&</nobr>");
			// Fallback to ensure negative numbers especially will not break - can help reduce 3 tokens to a single text mesh
			// Some slowdown due to regex cost but not too expensive as a fallback
			translation = _regexNegativeNumber.Replace(translation, "<nobr>$&</nobr>");
		}
		// Bolding runs after the nobr pass. The number lookbehind also accepts ">", so a number
		// directly after an inserted "<nobr>" tag still matches.
		translation = ReplaceKeywordNumberWithBold(translation);
		
		// Fast, crude cache resetting, but good enough 
		if (_translationReplacementCache.Count >= TranslationReplacementCacheSize)
		{
			_translationReplacementCache.Clear();
		}
		
		// Add cannot hit a duplicate key here, because a hit already returned above.
		_translationReplacementCache.Add(initialTranslation, translation);
	}

	public static string ReplacePlainBrackets(string translation)
	{
		// Wraps each bracket pair that is not already braced. "[Armor]" becomes "{[Armor]}", while
		// "{[Armor]}" is left alone because of the lookarounds.
		return _regexPlainBrackets.Replace(translation, "{$&}");
	}
	
	public static string ReplaceKeywordNumberWithBold(string translation)
	{
		// Wrap the keyword portion of the match in '<b>' and '</b>' TMPro markup
		return _regexKeywordThenNumber.Replace(translation, match =>
		{
			StringBuilder stringBuilder = _stringBuilderReplaceKeywordNumberWithBold;
			stringBuilder.Clear();
			stringBuilder.Append(match.Value);
			// Index 1 == the number or power group following the keyword
			Group keywordGroup = match.Groups[1]; 
			// Offsets are relative to the match start, because the builder holds only the match
			// text. Example: a match at 10 with its group at 22 and length 1 inserts "<b>" at 12
			// and "</b>" at 12 + 3 + 1 = 16.
			stringBuilder.Insert(keywordGroup.Index - match.Index, "<b>");
			stringBuilder.Insert(keywordGroup.Index - match.Index + "<b>".Length + keywordGroup.Length, "</b>");
			return stringBuilder.ToString();
		});
	}

	public static string ReplaceKeyMappings(string translation)
	{
		// If there is no InputManager or the control is unbound, the token is removed
		return _regexKeyMapping.Replace(translation, match =>
		{
			if (InputManager.Inst == null)
			{
				return string.Empty;
			}
			
			List<UserKeyMappingHelper.KeyDef> mappedKeys = InputManager.Inst.GetUserKeyMappingHelper().GetKeysMappedToControl(match.Groups[1].Value);
			if (mappedKeys.Count == 0)
			{
				return string.Empty;
			}

			// Only the first key bound to the control is shown, even when several keys are mapped
			// to it.
			return string.Format("TextFormat_KeyMapping".Localize(), mappedKeys[0].GetDisplayName());
		});
	}
	
	public static bool ShouldInsertNobreaks()
	{
		LanguageSourceData languageData = GetMainLanguageSource();
		int languageIndex = languageData.GetLanguageIndex(LocalizationManager.CurrentLanguage);
		// An unknown current language logs an error and returns false, so nobreak markup is
		// skipped rather than throwing.
		if (languageIndex < 0 || languageIndex >= languageData.mLanguages.Count)
		{
			Log.Error(LogGroups.Localization, $"{nameof(ShouldInsertNobreaks)}: Current language [{LocalizationManager.CurrentLanguage}] not found");
			return false;
		}

		return languageData.mLanguages[languageIndex].ShouldInsertNobreaks();
	}

	// Keyword tokens look like {[Keyword]}, power tokens like {[Effect0.Something]}
	// Numbers are any "word" that is 123, +45, or -67, optionally followed by X

	// Allow spaces (any non-newline whitespace) between a keyword and number (for the regex lookup and the replacement)
	private static readonly Regex _regexPlainBrackets = new Regex(@"(?<!{)\[[^\]]*](?!})");					// NOT preceded with {, [anything but square brackets], NOT followed by }
	private static readonly string _regexPower = @"(?i)\{\[Effect\d\.[^\]]*]}";							// {[Effect0.TokenPatternWithoutDoubleSquare]}
	private static readonly string _regexKeyword = @"\{\[(?!Effect\d\.)[^\]]*]}";						// Keyword lookup pattern (Power not included, specify via _regexPower)
	/// <summary>
	/// A number must start the text or follow whitespace, "]}" or "&gt;", and must be followed by
	/// whitespace, "{[", a comma, a period or "&lt;". Because of this, a number at the very end of
	/// the text never matches.
	/// </summary>
	private static readonly string _regexNumber = @"(?i)(?<=^|\s|]}|>)[-+]?\d+X?(?=\s|\{\[|,|\.|<)";	// Number lookup pattern: 15, -2, 3, 4X
	/// <summary>
	/// Character class subtraction, so this matches any whitespace except \n and \r. A keyword and
	/// its number on separate lines are never joined.
	/// </summary>
	private static readonly string _regexSpace = @"[\s-[\n\r]]";											// Non-newline whitespace
	
	// Keyword then the number or power
	private static readonly Regex _regexKeywordThenNumber = new Regex("(?i)" + 
																	_regexKeyword + 
			    														_regexSpace + "*" + 		// Preceding spaces
																	"((?:" + 
																	_regexNumber + // Number, 125, 225X, etc
																	")|(?:" + 
																	_regexPower +  // Any {[Power]} attached?
																	"))"
			    														, RegexOptions.IgnoreCase | RegexOptions.Compiled);
	
	// The number or power, then the keyword
	private static readonly Regex _regexNumberThenKeyword = new Regex("(?i)(?:(?:" + _regexNumber + 
							")|(?:" + 
							_regexPower +  // Any {[Power]} attached?
							"))" +
			    							_regexSpace + "*" + 			 // Needs 0 or more to match patterns like "2{[Keyword]}" without spaces
							_regexKeyword	// Keyword lookup pattern
			    							, RegexOptions.IgnoreCase | RegexOptions.Compiled);
	
	// Variant of _regexNumber with a focus on at least supporting negative numbers since the *Then approach can be missed
	private static readonly Regex _regexNegativeNumber = new Regex(@"(?i)(?<=^|\s|]}|>)(-\d+X?)(?=\s|\{\[|,|\.|<)", 
																	RegexOptions.IgnoreCase | RegexOptions.Compiled);

	private static readonly Regex _regexKeyMapping = new Regex(@"(?i)\{\[Key\.([^\]]*)]}", 
																	RegexOptions.IgnoreCase | RegexOptions.Compiled);
	
	/// <summary>
	/// This builder is shared and static, so ReplaceKeywordNumberWithBold is not reentrant across
	/// threads.
	/// </summary>
	private static StringBuilder _stringBuilderReplaceKeywordNumberWithBold = new StringBuilder(20);
	
	// Used to help boost the performance of terms that use the tokens above
	// First entry is source translation, second is the replaced version
	private const int TranslationReplacementCacheSize = 1000;
	private static Dictionary<string, string> _translationReplacementCache = new Dictionary<string, string>();

	static LocalizationUtil()
	{
		CoreSignals.ControlMappingChanged.AddListener(_translationReplacementCache.Clear);
		CoreSignals.LanguageChanged.AddListener(_translationReplacementCache.Clear);
	}
	
#endregion  // Localized String Processing


#region Localized Dynamic Strings

	// Match possible plural params inside high-level parameter text ( example: [EffectParam]  )
	// - May match multiple params or none, supports {} braces
	// - Match group 1 is the param name only
	private static readonly Regex _regexPossiblePluralParam = new Regex(@"(?i){?\[(?<EffectParam>(?:effect|paramint|codeint|statusmultiplier|trait)[^\]]*)]}?", RegexOptions.IgnoreCase | RegexOptions.Compiled);

	/// <summary>
	/// The export order differs from enum order. Plural comes last here, while GenerateTranslation
	/// writes Plural first and follows enum order for the rest.
	/// </summary>
	private static readonly ePluralType[] _pluralExportOrder = new ePluralType[]
	{
		ePluralType.Zero,
		ePluralType.One,
		ePluralType.Two,
		ePluralType.Few,
		ePluralType.Many,
		ePluralType.Plural
	};

	public static string FormatNumber(this int number)
	{
		// "n0" adds culture group separators and no decimals. For example, 12345 becomes "12,345"
		// in English.
		return number.ToString("n0", CurrentCulture);
	}

	public static string FormatNumber(float number)
	{
		// Shows at most two decimals and drops trailing zeros. For example, 1234.5 becomes
		// "1,234.5" and 2.0 becomes "2".
		return number.ToString("#,0.##", CurrentCulture);
	}

	public static string FormatNumberWithFunction(float number, ScoreModifierData.Function function)
	{
		string numberStr = null;

		if (function == ScoreModifierData.Function.AddPercent)
		{
			// AddPercent values are fractions. For example, 0.25 is formatted as 25 before the
			// percent format is applied.
			numberStr = string.Format("PercentFormat".Localize(), FormatNumber(number * 100f));
		}
		else
		{
			numberStr = FormatNumber(number);
		}

		// Localize the format based on function type
		if (function == ScoreModifierData.Function.Multiply)
		{
			return string.Format("TextFormat_Multiply".Localize(), numberStr);
		}

		// Add normally; dont include the '+' when negative since it will already result in proper number format
		if (number >= 0f)
		{
			return string.Format("TextFormat_Add".Localize(), numberStr);
		}
		else
		{
			return numberStr;
		}
	}
	
	public static string LocalizeWithNumber(this string formatKey, int number)
	{
		return string.Format(formatKey.Localize(), FormatNumber(number));
	}

	public static string LocalizeWithNumberPlural(this string formatKey, int number)
	{
		return formatKey.Localize(new LocalizedInteger(FormatNumber(number), number));
	}
	
	/// <summary>
	/// Formats a time span as localized hours/minutes (and optionally seconds).
	/// </summary>
	public static string FormatTimeSpan(this TimeSpan timespan, bool includeSeconds = false)
	{
		// Total hours are truncated, so a span of 1 day and 2 hours shows 26 hours plus Minutes.
		// Seconds are dropped unless requested, and are never rounded.
		int hours = (int)timespan.TotalHours;
		if (hours > 0)
		{
			if (includeSeconds)
			{
				return string.Format("TextFormat_TimeSpan_HoursMinutesSeconds".Localize(), hours, timespan.Minutes, timespan.Seconds);
			}
			return string.Format("TextFormat_TimeSpan_HoursMinutes".Localize(), hours, timespan.Minutes);
		}

		if (includeSeconds)
		{
			return string.Format("TextFormat_TimeSpan_MinutesSeconds".Localize(), timespan.Minutes, timespan.Seconds);
		}
		return string.Format("TextFormat_TimeSpan_Minutes".Localize(), timespan.Minutes);
	}

	/// <summary>
	/// Formats a string separated by commas, using a localized format
	/// based on the number of elements in the list.
	/// </summary>
	/// <param name="textElems">Elements separated by commas.</param>
	/// <returns>Comma separated string.</returns>
	public static string FormatWithCommas(params string[] textElems)
	{
		return FormatWithCommasInternal(textElems, false);
	}

	/// <summary>
	/// Formats a string separated by commas, with a localized 'and' near the end
	/// based on the number of elements in the list.
	/// </summary>
	/// <param name="textElems">Elements separated by commas.</param>
	/// <returns>Comma separated string.</returns>
	public static string FormatWithCommasAnd(params string[] textElems)
	{
		return FormatWithCommasInternal(textElems, true);
	}

	/// <summary>
	/// Formats a string separated by commas, optionally with a localized 'and' near the end
	/// based on the number of elements in the list.
	/// </summary>
	/// <param name="textElems">Elements separated by commas.</param>
	/// <returns>Comma separated string.</returns>
	public static string FormatListWithCommas(List<string> textElems, bool useAnd = false)
	{
		return FormatWithCommasInternal(textElems.ToArray(), useAnd);
	}

	private static string FormatWithCommasInternal(string[] textElems, bool useAnd)
	{
		if (textElems.Length == 0)
			return string.Empty;
		
		if (textElems.Length == 1)
			return textElems[0];
		
		string metaKeyPrefix = useAnd ? "TextFormat_CommasAnd_" : "TextFormat_Commas_";

		// The key suffix is one less than the number of text elements
		int format_metaIndex = textElems.Length - 1;

		var metaKey = $"{metaKeyPrefix}{format_metaIndex}";
		// The array is passed as the params argument list, so each element fills its own
		// placeholder.
		return string.Format(metaKey.Localize(), textElems);
	}

	/// <summary>
	/// Creates the string similar to Join(T, System.Collections.Generic.IEnumerable <T>)
	/// using a localized separator.
	/// </summary>
	/// <param name="textElems">List of strings to concatenate</param>
	/// <param name="dividerKey">key to retrieve the separator</param>
	/// <returns>Concatentated string with embedded seperators</returns>
	public static string FormatListWithDivider(List<string> textElems, string dividerKey)
	{
		return string.Join(dividerKey.Localize(), textElems);
	}

#endregion  // Localized Dynamic Strings


#region Older Localization Systems

	public static void InitInkHelper()
	{
		if (_inkHelper == null)
		{
			_inkHelper = new InkLocalizationHelper();
			_inkHelper.Init();
		}
	}
	
	public static bool IsInkLocalizationTurnedOn()
	{
		return _inkHelper != null && _inkHelper.IsLocTurnedOn();
	}

	public static string GetInkKey(string englishText)
	{
		// If InitInkHelper has not run, every text maps to the reserved null Ink key.
		return _inkHelper?.GetInkKey(englishText) ?? InkNullKey;
	}

	public static bool ShouldLocalizeInkText(string englishInkText)
	{
		return !string.IsNullOrWhiteSpace(englishInkText) && !englishInkText.StartsWith("ErrorMsg", true, null);
	}

	public static bool IsInkKeyFormat(string key)
	{
		if (string.IsNullOrWhiteSpace(key))
		{
			return false;
		}
		return key.StartsWith(InkKeyPrefix);
	}
	
#endregion  // Older Localization Systems

	
#region Language Management

	public static string GetLanguageNameKey(string languageCode)
	{
		return $"{LanguageNameKeyPrefix}{languageCode}";
	}

	public static string CreateInkKey()
	{
		var inkSource = GetInkLanguageSource();
		
		// The search starts just past the term count and skips taken keys and the null key. With
		// 12 terms it first tries "InkLoc-0013". D4 only pads, so numbers past 9999 produce longer
		// keys.
		int newKeyCounter = inkSource.mTerms.Count + 1;
		while (true)
		{
			string candidateKey = $"{InkKeyPrefix}{newKeyCounter:D4}";

			if (candidateKey != InkNullKey && !inkSource.ContainsTerm(candidateKey))
			{
				return candidateKey;
			}

			newKeyCounter++;
		}
	}

	public static List<string> GetPossiblePluralParams(string translation)
	{
		// Only the main (Plural) text is scanned, so parameters that appear only in other plural
		// forms are not returned.
		translation = new TextPlurals(translation).GetMainText();
		
		MatchCollection matches = _regexPossiblePluralParam.Matches(translation);

		List<string> plurals = new List<string>(4);

		foreach (Match match in matches)
		{
			plurals.Add(match.Groups[1].Value);
		}

		return plurals;
	}

	public static List<ePluralType> GetPluralsUsedByAnyLanguage()
	{
		// Plural is always included, regardless of language		
		List<ePluralType> result = new List<ePluralType>(_pluralExportOrder.Length);
		
		// Iterate in export order (which may not match enum value order)
		foreach (ePluralType pluralType in _pluralExportOrder)
		{
			// Check each language for usage
			foreach (string languageCode in GetMainLanguageSource().GetLanguagesCode())
			{
				// The main Plural category is implicitly supported for any/all languages
				if (pluralType == ePluralType.Plural || GoogleLanguages.LanguageHasPluralType(languageCode, pluralType.ToString()))
				{
					result.Add(pluralType);
					// The break stops the language loop once one language uses this type, so each
					// type is added at most once.
					break;
				}
			}
		}

		return result;
	}
	
	public static List<List<ePluralType>> GetPluralsUsedByLanguages()
	{
		// This is by languages (first element) then the plurals per language
		List<string> languageCodes = GetMainLanguageSource().GetLanguagesCode();

		List<List<ePluralType>> result = new List<List<ePluralType>>(languageCodes.Count);
		foreach (string languageCode in languageCodes)
		{
			// For each container, define the collection of plural types per language
			result.Add(new List<ePluralType>(_pluralExportOrder.Length));
		}
		
		// Iterate in export order (which may not match enum value order)
		foreach (ePluralType pluralType in _pluralExportOrder)
		{
			// Check each language for usage
			for (int languageIndex = 0; languageIndex < languageCodes.Count; languageIndex++)
			{
				// The main Plural category is implicitly supported for any/all languages and adds to all language lists
				if (pluralType == ePluralType.Plural || GoogleLanguages.LanguageHasPluralType(languageCodes[languageIndex], pluralType.ToString()))
				{
					// The outer list is indexed by language in the order of GetLanguagesCode. Each
					// inner list follows the export order.
					result[languageIndex].Add(pluralType);
				}
			}
		}

		return result;
	}
	
#endregion  // Language Management

	
#region Date Conversion

	/// <summary>
	/// Reads the date/time parts of the given DateTime in the current culture's calendar
	/// and builds a new DateTime from them.
	/// </summary>
	public static DateTime GetDateTimeFromCultureCalendar(DateTime sourceDateTime)
	{
		// This uses the thread culture, not the localization CurrentCulture. A calendar whose year
		// differs, such as a lunar or era-based one, yields a Gregorian DateTime holding those
		// numbers, and it can throw if they are out of range.
		var calendar = CultureInfo.CurrentCulture.Calendar;

		int y = calendar.GetYear(sourceDateTime);
		int M = calendar.GetMonth(sourceDateTime);
		int d = calendar.GetDayOfMonth(sourceDateTime);
		int h = calendar.GetHour(sourceDateTime);
		int m = calendar.GetMinute(sourceDateTime);
		int s = calendar.GetSecond(sourceDateTime);

		return new DateTime(y, M, d, h, m, s);
	}

	/// <summary>
	/// Interprets the current UTC date/time parts in the current culture calendar.
	/// Falls back to regular UTC if that fails.
	/// </summary>
	/// <returns>UTC DateTime in culture calendar.</returns>
	public static DateTime GetUtcFromCultureCalendar()
	{
		DateTime result;
		try
		{
			var calendar = CultureInfo.CurrentCulture.Calendar;
			// UtcNow is read separately for each part, so a rollover between reads can mix two
			// instants. The returned value has Unspecified kind.
			result = calendar.ToDateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month,
				DateTime.UtcNow.Day, DateTime.UtcNow.Hour, DateTime.UtcNow.Minute, DateTime.UtcNow.Second, 0);
		}
		catch (Exception e)
		{
			// Catches conversion failure, for example when the Gregorian parts are invalid in the
			// culture calendar, and falls back to plain UtcNow.
			Log.Warning(LogGroups.Localization, $"Unable to parse the UTC date using the {CultureInfo.CurrentCulture.Calendar} calendar: {e}");
			result = DateTime.UtcNow;
		}

		return result;
	}

#endregion  // Date Conversion
	
}  // class
