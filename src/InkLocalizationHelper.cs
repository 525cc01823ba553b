/*
 * Maps English ink text back to its localization key. Init loads the ink language source and
 * builds an English-to-key dictionary, which GetInkKey then reads.
 */
using System.Collections.Generic;
using I2.Loc;

public class InkLocalizationHelper
{
	/// <summary>
	/// For duplicate English text, Init keeps the first key found.
	/// </summary>
	private Dictionary<string, string> _englishToKeyDict = new Dictionary<string, string>();

	private LanguageSourceData _source;

	/// <summary>
	/// Must run before IsLocTurnedOn or GetInkKey, since both read state set here; calling it again
	/// rebuilds the map from scratch.
	/// </summary>
	public void Init()
	{
		_source = LocalizationUtil.GetInkLanguageSource();
		_englishToKeyDict.Clear();
		foreach (string termsList in _source.GetTermsList())
		{
			string englishTranslation = _source.GetTermData(termsList).GetEnglishTranslation(applyParameters: false);
			if (!_englishToKeyDict.ContainsKey(englishTranslation))
			{
				_englishToKeyDict.Add(englishTranslation, termsList);
			}
		}
	}

	/// <summary>
	/// An ink source with no terms counts as localization being switched off.
	/// </summary>
	public bool IsLocTurnedOn()
	{
		return _source.mTerms.Count > 0;
	}

	public string GetInkKey(string englishText)
	{
		// Text that is not in the map yields null.
		if (!_englishToKeyDict.TryGetValue(englishText, out var value))
		{
			return null;
		}
		return value;
	}
}
