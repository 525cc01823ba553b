// Stand-in for I2 Localization (I2.Loc.LocalizeTarget_TextMeshPro_UGUI): the lookup of the term that gives
// a TextMeshPro label its font material in a language.
using UnityEngine;

namespace I2.Loc
{
	public class LocalizeTarget_TextMeshPro_UGUI
	{
		/// <summary>The term whose translation in the language names the material; null when none does.</summary>
		public static string FindTermForFontMaterial(string languageName, Material fontMaterial)
		{
			if (string.IsNullOrEmpty(languageName) || fontMaterial == null)
			{
				return null;
			}
			string materialName = fontMaterial.name;
			foreach (LanguageSourceData source in LocalizationManager.Sources)
			{
				int index = source.GetLanguageIndex(languageName, true, true);
				if (index < 0)
				{
					continue;
				}
				foreach (TermData term in source.mTerms)
				{
					if (term.Languages != null && index < term.Languages.Length && (term.Languages[index] == materialName || (term.Languages[index] ?? string.Empty).EndsWith("/" + materialName)))
					{
						return term.Term;
					}
				}
			}
			return null;
		}
	}
}
