/*
 * Enums for language load-state flags, translation state, plural categories and spreadsheet update
 * modes.
 */
using UnityEngine;

namespace I2.Loc
{
	/// <summary>
	/// Each member is a distinct power of two, so they combine: DISABLED | KEEP_LOADED gives 3.
	/// </summary>
	public enum eLanguageDataFlags { DISABLED = 1 << 0, KEEP_LOADED = 1 << 1, NOT_LOADED = 1 << 2, INSERT_NOBRS = 1 << 3 };

	public enum TranslationFlag : byte {  Normal = 1, AutoTranslated, Archived };
	public enum ePluralType { Zero, One, Two, Few, Many, Plural};
	public enum eSpreadsheetUpdateMode { None, Replace, Merge, AddNewTerms};
}
