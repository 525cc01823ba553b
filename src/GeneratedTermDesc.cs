/*
 * Builds a translator-facing description of a localization term from the placeholders in its
 * first-language text. Refresh scans that text with one regex, classifies each placeholder and
 * keeps the Param entries in step by position, so descriptions typed for unchanged placeholders
 * survive. Each Param decides whether it is complete and what text describes it, using a
 * replacement-keyword table found among the registered parameter managers. GenerateDescription
 * joins an optional replacement header, the trigger text and one line per placeholder.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using I2.Loc;
using JetBrains.Annotations;
using LansaLix.Logging;

[Serializable]
public class GeneratedTermDesc
{
	public enum ParamType
	{
		Number,
		Formatting,
		Replacement,
		Story,
		InkInsertion
	}

	[Serializable]
	public class Param
	{
		/// <summary>
		/// Skips an opening "{[", "{" or "[" and captures up to the next "]" or "}"; for
		/// "{[effect0.power]}" group 1 is "effect0.power".
		/// </summary>
		private static readonly Regex _regexInnerParam = new Regex("(?:{\\[|{|\\[)([^\\]}]*)");

		/// <summary>
		/// For story tokens this captures only the letters before the first colon, so "{card:abc}"
		/// yields "card".
		/// </summary>
		private static readonly Regex _regexInnerStoryParam = new Regex("(?i){([a-z]+):", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

		public string param;

		public ParamType type;

		public string desc;

		public Param(string param, ParamType type)
		{
			this.param = param;
			this.type = type;
			desc = string.Empty;
		}

		/// <summary>
		/// Formatting and ink-insertion placeholders cannot be described automatically, so they
		/// depend on the desc field being typed in by hand.
		/// </summary>
		public bool IsManuallyEnteredDescription()
		{
			if (type != ParamType.Formatting)
			{
				return type == ParamType.InkInsertion;
			}
			return true;
		}

		[CanBeNull]
		public ReplacementStringData GetReplacementStringData()
		{
			if (type != ParamType.Replacement)
			{
				return null;
			}
			// Null when no global handler is registered or when the inner keyword has no
			// replacement entry.
			return FindLocalizationGlobalParameterHandler()?.LookupReplacement(GetInnerParam());
		}

		public StoryChoiceData.PreviewType GetStoryType()
		{
			if (type != ParamType.Story)
			{
				return StoryChoiceData.PreviewType.None;
			}
			// A prefix that does not name a PreviewType counts as None, which IsComplete treats as
			// incomplete.
			if (!Enum.TryParse<StoryChoiceData.PreviewType>(GetInnerParam(), out var result))
			{
				return StoryChoiceData.PreviewType.None;
			}
			return result;
		}

		public string GetInnerParam()
		{
			Regex pattern = ((type == ParamType.Story) ? _regexInnerStoryParam : _regexInnerParam);
			return pattern.Match(param).Groups[1].Value;
		}

		public bool IsComplete()
		{
			if (IsManuallyEnteredDescription())
			{
				return !string.IsNullOrWhiteSpace(desc);
			}
			if (type == ParamType.Number)
			{
				return true;
			}
			if (type == ParamType.Replacement)
			{
				ReplacementStringData replacementStringData = GetReplacementStringData();
				if (replacementStringData != null)
				{
					return replacementStringData.ReplacementTextKey.HasTranslation();
				}
				return false;
			}
			if (type == ParamType.Story)
			{
				return GetStoryType() != StoryChoiceData.PreviewType.None;
			}
			return false;
		}

		[CanBeNull]
		public string GenerateDescription()
		{
			// Any incomplete param returns null; the outer GenerateDescription turns that into an
			// empty entry and can log a warning.
			if (IsComplete())
			{
				if (IsManuallyEnteredDescription())
				{
					return desc;
				}
				if (type == ParamType.Number)
				{
					return "A number";
				}
				if (type == ParamType.Replacement)
				{
					// IsComplete has already confirmed that the replacement data exists, so it is
					// not null here.
					return GetReplacementStringData().ReplacementTextKey.Localize();
				}
				if (type == ParamType.Story)
				{
					switch (GetStoryType())
					{
					case StoryChoiceData.PreviewType.Card:
						return "A card name.  For example: Trap Chute";
					case StoryChoiceData.PreviewType.Relic:
						return "A blessing name.  For example: Pyre Hungry";
					case StoryChoiceData.PreviewType.Relic_Name:
						return "A blessing name.  For example: Pyre Hungry";
					case StoryChoiceData.PreviewType.Upgrade:
						return "An upgrade name.  For example: Monster Railspike";
					// A recognized story type not listed above gets an empty description rather
					// than null.
					default:
						return string.Empty;
					}
				}
			}
			return null;
		}
	}

	/// <summary>
	/// Alternatives are tried left to right, so an effect, paramint or similar bracketed token
	/// becomes Number and "[inkinsert...]" becomes InkInsertion before the catch-all Replacement
	/// branch can take it. "{0}"-style tokens are Formatting, and "{name:...}" tokens are Story.
	/// </summary>
	private static readonly Regex _regexParam = new Regex("(?i)(?<Number>{?\\[(?:effect|paramint|dynamicint|codeint|statusmultiplier|trait)[^\\]]*]}?)|(?<InkInsertion>{?\\[inkinsert[^\\]]*]}?)|(?<Formatting>{\\d+})|(?<Story>{[a-z]+:[^}]*})|(?<Replacement>{?\\[[^\\]]+]}?)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

	/// <summary>
	/// Holds one entry per placeholder, in the order the placeholders appear in the text.
	/// </summary>
	public List<Param> paramDescs = new List<Param>(4);

	public string triggerDesc = string.Empty;

	public bool IsComplete()
	{
		foreach (Param paramDesc in paramDescs)
		{
			if (!paramDesc.IsComplete())
			{
				return false;
			}
		}
		return true;
	}

	public void Refresh(TermData termData)
	{
		// Only the language at index 0 is parsed, and only the main text that TextPlurals extracts
		// from it.
		string mainText = new TextPlurals(termData.Languages[0]).GetMainText();
		MatchCollection matchCollection = _regexParam.Matches(mainText);
		for (int i = 0; i < matchCollection.Count; i++)
		{
			Match match = matchCollection[i];
			string value = match.Value;
			// The named groups are alternatives, so at most one succeeds per match; Formatting is
			// kept when none of the other groups did.
			ParamType type = ParamType.Formatting;
			if (match.Groups[ParamType.Number.ToString()].Success)
			{
				type = ParamType.Number;
			}
			if (match.Groups[ParamType.Replacement.ToString()].Success)
			{
				type = ParamType.Replacement;
			}
			if (match.Groups[ParamType.Story.ToString()].Success)
			{
				type = ParamType.Story;
			}
			if (match.Groups[ParamType.InkInsertion.ToString()].Success)
			{
				type = ParamType.InkInsertion;
			}
			// An entry is replaced only when its text or type differs at the same index. A
			// placeholder inserted early therefore shifts the later ones and discards their
			// descriptions: old [A,B] with new text A,C,B gives A kept, C replacing B, and a fresh
			// B appended.
			if (i >= paramDescs.Count || !(paramDescs[i].param == value) || paramDescs[i].type != type)
			{
				Param item = new Param(value, type);
				if (i < paramDescs.Count)
				{
					paramDescs[i] = item;
				}
				else
				{
					paramDescs.Add(item);
				}
			}
		}
		// Drops the entries left over when the text now has fewer placeholders.
		if (matchCollection.Count < paramDescs.Count)
		{
			paramDescs.RemoveRange(matchCollection.Count, paramDescs.Count - matchCollection.Count);
		}
	}

	public string GenerateDescription(TermData termData, bool logWarnings = false)
	{
		StringBuilder stringBuilder = new StringBuilder(64);
		// When this term is itself the replacement text of some keyword, the description starts by
		// naming that keyword.
		ReplacementStringData replacementStringData = FindLocalizationGlobalParameterHandler()?.LookupReplacementByTextKey(termData.Term);
		if (replacementStringData != null)
		{
			stringBuilder.Append("This is the replacement text for: [");
			stringBuilder.Append(replacementStringData.Keyword);
			stringBuilder.Append("]");
			stringBuilder.Append(Environment.NewLine);
		}
		if (!string.IsNullOrEmpty(triggerDesc))
		{
			stringBuilder.Append(triggerDesc);
			stringBuilder.Append(Environment.NewLine);
		}
		foreach (Param paramDesc in paramDescs)
		{
			string text = paramDesc.GenerateDescription();
			if (text == null && logWarnings)
			{
				Log.Warning(LogGroups.Localization, "Generating Term Description: Param " + paramDesc.param + " of Term " + termData.Term + " has a missing description.");
			}
			text = text ?? string.Empty;
			stringBuilder.Append(paramDesc.param);
			stringBuilder.Append(": ");
			stringBuilder.Append(text);
			stringBuilder.Append(Environment.NewLine);
		}
		// A leading newline is added only when there is content, so an empty description stays
		// empty.
		if (stringBuilder.Length > 0)
		{
			stringBuilder.Insert(0, Environment.NewLine);
		}
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Initializes I2 Localization if needed and returns the first registered
	/// LocalizationGlobalParameterHandler, or null when none is registered.
	/// </summary>
	public static LocalizationGlobalParameterHandler FindLocalizationGlobalParameterHandler()
	{
		LocalizationManager.InitializeIfNeeded();
		foreach (ILocalizationParamsManager paramManager in LocalizationManager.ParamManagers)
		{
			if (paramManager is LocalizationGlobalParameterHandler result)
			{
				return result;
			}
		}
		return null;
	}
}
