using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using I2.Loc;
using LansaLix;
using LansaLix.Logging;

/// <summary>
/// A single plurals text item for a specific plurals form category.
/// </summary>
public class TextPlural
{
	private string _text = string.Empty;
	// Start and length of a substring within _text
	private int _substringBeg = 0;
	private int _substringLen = 0;
	
	public void Clear()
	{
		_text = string.Empty;
		_substringBeg = 0;
		_substringLen = 0;
	}

	public bool HasText()
	{
		return _substringLen > 0;
	}
	
	public bool HasNonWhitespaceText()
	{
		// First check for not-applicable plurals marker within the substring region
		int invalidPluralIndex = _text.IndexOf(LocalizationUtil.SpreadsheetExportNotApplicablePlural, _substringBeg);
		// Only a marker that starts inside the substring counts. A marker that starts inside but
		// runs past the end still hides the form.
		if (invalidPluralIndex >= _substringBeg && invalidPluralIndex < _substringBeg + _substringLen)
		{
			return false;
		}
			
		// Similar to an IsNullOrWhiteSpace, but for the substring region
		for (int i = 0; i < _substringLen; i++)
		{
			if (!char.IsWhiteSpace(_text[_substringBeg + i]))
			{
				return true;
			}
		}
		
		return false;
	}
	
	public string GetText()
	{
		// The whole string is returned only when the range spans all of it. Equal length with a
		// nonzero start cannot occur after clamping.
		if (_substringLen != _text.Length)
		{
			return _text.Substring(_substringBeg, _substringLen);
		}
		else
		{
			return _text;
		}
	}
	
	public void SetText(string text, int substringBeg, int substringLen)
	{
		text = text ?? string.Empty;
			
		// These should never happen, should be immediately obvious even in production so checking even then (plus we have retail debugging through I2 inspector)			
		Log.Assert(substringLen >= 0 && substringBeg <= text.Length, LogGroups.Localization);
		Log.Assert(substringBeg >= 0 && (substringBeg + substringLen) <= text.Length, LogGroups.Localization);
			
		// Resulting checks from the above asserts, should help ensure we don't go out of range elsewhere (e.g. not clamping _substringBeg would break adjacent plurals setups)
		substringBeg = CoreUtil.Clamp(substringBeg, 0, text.Length);
		substringLen = CoreUtil.Clamp(substringLen, 0, text.Length - substringBeg);
		
		_text = text;
		_substringBeg = substringBeg;
		_substringLen = substringLen;
	}

	public void SetText(string text)
	{
		text = text ?? string.Empty;
		SetText(text, 0, text.Length);
	}
}  // class


/// <summary>
/// Class to encapsulate all plural translations within the current translation.
/// </summary>
public class TextPlurals
{
	//--------------------------------------------------------------------------
	// Types, constants

	#region Types, Constants
	
	// Plurals regex, example: "Some text[i2p_Two]2 things[i2p_Many]Many things"
	// "(?i)" - ignore case, lower-case is the actual tag pattern we style it as however
	private static readonly Regex _regexPluralTag = new Regex(@"(?i)\[i2p_((?:Zero)|(?:One)|(?:Two)|(?:Few)|(?:Many)|(?:Plural))]", RegexOptions.IgnoreCase | RegexOptions.Compiled);
	
	#endregion  // Types, Constants

	//--------------------------------------------------------------------------
	// Member data

	#region Member Data
	
	private string _parsedTranslation = string.Empty;
	
	/// <summary>
	/// The array is indexed by enum value, which assumes ePluralType values are contiguous from 0.
	/// Entries stay null until a form is parsed or set.
	/// </summary>
	private TextPlural[] _plurals = new TextPlural[Enum.GetNames(typeof(ePluralType)).Length];
	
	#endregion  // Member Data

	//--------------------------------------------------------------------------
	// Run-time Access

	#region Run-time Access
	
	public TextPlurals()
	{
	}

	/// <param name="translation">string from which to parse tagged plurals</param>
	public TextPlurals(string translation)
	{
		Set(translation);
	}
	
	public void Clear()
	{
		_parsedTranslation = String.Empty;
		
		// Cleared entries stay allocated, so HasPlural depends on text length rather than on null.
		foreach (TextPlural textPlural in _plurals)
		{
			textPlural?.Clear();
		}
	}
	
	public TextPlurals Set(string translation)
	{
		ParseTranslation(translation);
		return this;
	}

	#endregion  // Run-time Access

	//--------------------------------------------------------------------------
	// Plurals

	#region Plurals
	
	private TextPlural GetPlural(ePluralType type)
	{
		return _plurals[(int)type];
	}

	// Will create a new plurals container for the specified type, if this specific plurals entry exists
	private TextPlural GetOrCreatePlural(ePluralType type)
	{
		if (GetPlural(type) == null)
		{
			_plurals[(int)type] = new TextPlural();
		}
		
		return GetPlural(type);
	}
	
	public void ClearPlural(ePluralType type)
	{
		var plural = GetPlural(type);
		plural?.Clear();
	}
	
	// Like a TryGetPlural, but for a bool's usefulness (similar to a !IsNullOrWhiteSpace check)
	// Returns if this plural markup contains any *non-whitespace* text
	public bool HasPlural(ePluralType type)
	{
		var plural = GetPlural(type);
		
		if (plural == null)
		{
			return false;
		}
		
		if (type == ePluralType.Plural)
		{
			// Main translation ("Plural") can be considered empty if our range is empty, but still may be whitespace (should be ok to show whitespace only though) 
			return plural.HasText();
		}
		
		// Only return true if this plural has some non-whitespace content (so custom markers can be used without this returning true)
		return plural.HasNonWhitespaceText();
	}

	public string GetMainText()
	{
		return GetPluralText(ePluralType.Plural);
	}
	
	// Get a specific plural text
	public string GetPluralText(ePluralType type, bool useFallbackText = true, bool fillInFewWithPlural = false)
	{
		if (HasPlural(type))
		{
			return GetPlural(type).GetText();
		}
		
		// Special case where Few falls back to the main Plural text
		if (fillInFewWithPlural && type == ePluralType.Few && HasPlural(ePluralType.Plural))
		{
			return GetPlural(ePluralType.Plural).GetText();
		}
		
		if (useFallbackText)
		{
			if (HasPlural(ePluralType.Plural))
			{
				return GetPlural(ePluralType.Plural).GetText();
			}
		}
		
		return string.Empty;
	}

	public void SetPluralText(ePluralType type, string text)
	{
		GetOrCreatePlural(type).SetText(text);
	}
	
	// Parse "MainText[i2p_Zero]..." -> later users can read _plurals container to read translation phrases
	private void ParseTranslation(string translation)
	{
		// Clear runs first, so forms from a previous parse do not leak into the new result.
		Clear();
		
		if (string.IsNullOrEmpty(translation))
		{
			return;
		}

		_parsedTranslation = translation;

		// Match all plural tags
		MatchCollection matches = _regexPluralTag.Matches(translation);
		
		// The text before the first tag is stored as the Plural entry
		int remainderMatchStart = matches.Count == 0 ? translation.Length : matches[0].Index;
		GetOrCreatePlural(ePluralType.Plural).SetText(translation, 0, remainderMatchStart);
		
		// Parse remainder of the string, now pairs of tags and the translations
		for (int i = 0; i < matches.Count; i++)
		{
			Match match = matches[i];
			
			// The tag name determines the plural type
			ePluralType pluralType;
			if (!Enum.TryParse(match.Groups[1].Value, true, out pluralType))
			{
				Log.Error(LogGroups.Localization, $"{nameof(TextPlurals)}.{nameof(ParseTranslation)}: Unable to parse plural tag: {match.Groups[1].Value}");
				// An unparsable tag is skipped, and its text is dropped rather than merged into
				// the previous form.
				continue;
			}

			// The translation is the remainder of the string from the match's index+length to the next match's index or the end of the string
			int textStart = match.Index+match.Length;
			int textEnd = i + 1 < matches.Count ? matches[i+1].Index : translation.Length;
			
			// Add the parsed result to the unique plural container
			GetOrCreatePlural(pluralType).SetText(translation, textStart, textEnd - textStart);
		}
	}

	/// <summary>
	/// Generates a string based on this plural's setup (e.g. main text) and also any rules on adding additional plural types or using fallback text.
	/// <param name="pluralsToGenerate">Plural types to include; null includes only the plurals that have text</param>
	/// <param name="useFallbackText">Set false to export empty values for particular plurals</param>
	/// </summary>
	public string GenerateTranslation(List<ePluralType> pluralsToGenerate = null, bool useFallbackText = true, bool fillInFewWithPlural = false, bool showInitialTag = false, bool removeDuplicates = false)
	{
		// Note: Using parsedTranslationLength is only an estimation of the resulting size
		int parsedTranslationLength = _parsedTranslation.Length;
		StringBuilder result = new StringBuilder(Math.Max(20, parsedTranslationLength));

		if (showInitialTag)
		{
			result.Append($"[i2p_{ePluralType.Plural}]");
		}

		result.Append(GetPluralText(ePluralType.Plural));

		// Tags are written in enum order. Entries from pluralsToGenerate that are not in the enum
		// are ignored.
		foreach (ePluralType pluralType in Enum.GetValues(typeof(ePluralType)))
		{
			if (pluralType == ePluralType.Plural)
			{
				continue;	/* handled by code path above */
			}
			
			if (pluralsToGenerate != null)
			{
				// Allow specification of which types to include (e.g. corresponding to languages)
				if (!pluralsToGenerate.Contains(pluralType))
				{
					continue;
				}
			}
			else
			{
				// Skip plurals without text (unless Few is filled in with the main Plural text)
				if (!HasPlural(pluralType) && (!fillInFewWithPlural || pluralType != ePluralType.Few))
				{
					continue;
				}
			}

			// With fallback on, a missing form exports the main text. With fallback off, it
			// exports an empty tag body.
			string translation = GetPluralText(pluralType, useFallbackText, fillInFewWithPlural);

			// Skip adding duplicate translations with the main plural text content
			if (removeDuplicates && translation == GetMainText())
			{
				continue;
			}

			result.Append($"[i2p_{pluralType}]");
			result.Append(translation);
		}
		
		return result.ToString();
	}
	
	#endregion  // Plurals
	
}  // class
