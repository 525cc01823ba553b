// Stand-in for I2 Localization (I2.Loc): a language source held in memory: its languages and its terms,
// each term with one translation per language. The code or a test fills it (AddLanguage, AddTerm, the
// term's Languages array).
using System;
using System.Collections.Generic;

namespace I2.Loc
{
	[Serializable]
	public class LanguageData
	{
		public string Name;

		public string Code;

		/// <summary>eLanguageDataFlags bits.</summary>
		public byte Flags;

		public bool IsEnabled()
		{
			return (Flags & (byte)eLanguageDataFlags.DISABLED) == 0;
		}

		/// <summary>Languages that keep numbers and keywords together with nobreak markup.</summary>
		public bool ShouldInsertNobreaks()
		{
			return (Flags & (byte)eLanguageDataFlags.INSERT_NOBRS) != 0;
		}
	}

	[Serializable]
	public class TermData
	{
		public string Term = string.Empty;

		/// <summary>One translation per language of the source, in the source's language order.</summary>
		public string[] Languages = new string[0];
	}

	[Serializable]
	public class LanguageSourceData
	{
		public List<LanguageData> mLanguages = new List<LanguageData>();

		public List<TermData> mTerms = new List<TermData>();

		private readonly Dictionary<string, TermData> _termsByName = new Dictionary<string, TermData>(StringComparer.Ordinal);

		/// <summary>Adds a language (and an empty translation slot to every term); an existing name is kept.</summary>
		public void AddLanguage(string LanguageName, string LanguageCode)
		{
			if (GetLanguageIndex(LanguageName, false, true) >= 0)
			{
				return;
			}
			mLanguages.Add(new LanguageData { Name = LanguageName, Code = LanguageCode });
			int count = mLanguages.Count;
			foreach (TermData term in mTerms)
			{
				if (term.Languages == null || term.Languages.Length < count)
				{
					string[] languages = new string[count];
					if (term.Languages != null)
					{
						Array.Copy(term.Languages, languages, term.Languages.Length);
					}
					term.Languages = languages;
				}
			}
		}

		/// <summary>Index of a language by name (or code). With AllowCategoryMistmatch, "English (Canada)" and
		/// "English" match on their base name. A missing language is added unless DontAddNewLanguage.</summary>
		public int GetLanguageIndex(string language, bool AllowCategoryMistmatch = true, bool DontAddNewLanguage = true)
		{
			if (string.IsNullOrEmpty(language))
			{
				return -1;
			}
			for (int i = 0; i < mLanguages.Count; i++)
			{
				if (string.Equals(mLanguages[i].Name, language, StringComparison.OrdinalIgnoreCase))
				{
					return i;
				}
			}
			if (AllowCategoryMistmatch)
			{
				string baseName = BaseLanguageName(language);
				for (int i = 0; i < mLanguages.Count; i++)
				{
					if (string.Equals(BaseLanguageName(mLanguages[i].Name), baseName, StringComparison.OrdinalIgnoreCase))
					{
						return i;
					}
				}
			}
			if (!DontAddNewLanguage)
			{
				AddLanguage(language, GoogleLanguages.GetLanguageCode(language));
				return mLanguages.Count - 1;
			}
			return -1;
		}

		/// <summary>"Chinese (Simplified)" gives "Chinese"; "English" stays "English".</summary>
		internal static string BaseLanguageName(string language)
		{
			if (language == null)
			{
				return string.Empty;
			}
			int cut = language.IndexOfAny(new[] { '(', '[', '/' });
			return (cut < 0 ? language : language.Substring(0, cut)).Trim();
		}

		/// <summary>Codes of the enabled languages, in order.</summary>
		public List<string> GetLanguagesCode()
		{
			List<string> codes = new List<string>(mLanguages.Count);
			foreach (LanguageData language in mLanguages)
			{
				if (language.IsEnabled())
				{
					codes.Add(language.Code);
				}
			}
			return codes;
		}

		public TermData AddTerm(string term)
		{
			TermData existing = GetTermData(term);
			if (existing != null)
			{
				return existing;
			}
			TermData data = new TermData { Term = term, Languages = new string[mLanguages.Count] };
			mTerms.Add(data);
			_termsByName[term] = data;
			return data;
		}

		public bool ContainsTerm(string term)
		{
			return GetTermData(term) != null;
		}

		public TermData GetTermData(string term)
		{
			if (string.IsNullOrEmpty(term))
			{
				return null;
			}
			if (_termsByName.TryGetValue(term, out TermData data) && data.Term == term)
			{
				return data;
			}
			// Terms added straight to mTerms, or renamed, are found by a scan and then remembered.
			foreach (TermData candidate in mTerms)
			{
				if (candidate != null && candidate.Term == term)
				{
					_termsByName[term] = candidate;
					return candidate;
				}
			}
			return null;
		}

		public List<string> GetTermsList()
		{
			List<string> terms = new List<string>(mTerms.Count);
			foreach (TermData term in mTerms)
			{
				terms.Add(term.Term);
			}
			return terms;
		}

		/// <summary>Gives the term a new name; false when the name is empty or already taken.</summary>
		public bool RenameTerm(TermData termData, string newName)
		{
			if (termData == null || string.IsNullOrEmpty(newName) || ContainsTerm(newName))
			{
				return false;
			}
			_termsByName.Remove(termData.Term);
			termData.Term = newName;
			_termsByName[newName] = termData;
			if (!mTerms.Contains(termData))
			{
				mTerms.Add(termData);
			}
			return true;
		}

		/// <summary>The term's text in the language. An empty translation falls back to the first language
		/// that has one (fellBack tells). False when the source has no such term.</summary>
		internal bool TryGetTranslation(string term, string language, out string translation, out bool fellBack)
		{
			translation = null;
			fellBack = false;
			TermData data = GetTermData(term);
			if (data == null)
			{
				return false;
			}
			string[] texts = data.Languages ?? new string[0];
			int index = GetLanguageIndex(language);
			if (index >= 0 && index < texts.Length && !string.IsNullOrEmpty(texts[index]))
			{
				translation = texts[index];
				return true;
			}
			for (int i = 0; i < texts.Length; i++)
			{
				if (!string.IsNullOrEmpty(texts[i]))
				{
					translation = texts[i];
					fellBack = true;
					return true;
				}
			}
			translation = string.Empty;
			return true;
		}
	}
}
