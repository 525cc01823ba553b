using UnityEngine;
using I2.Loc;
using LansaLix;
using LansaLix.Logging;

/// <summary>
/// Tools that take in a string will also typically take in one of these structs
/// As how text is resolved may differ based on the localization type being used
///
/// If `language` is null set to the current language
/// </summary>
public struct TextInLanguage
{
	public readonly string text;
	public readonly string language;
	
	/// <summary>
	/// A null language means the current language.
	/// </summary>
	public TextInLanguage(string text, string language)
	{
		this.text = text;
		this.language = language;
	}
    
	public TextInLanguage(string text)
	{
		this.text = text;
		this.language = null;
	}
}
