/*
 * Serialized pairing of a language name with a TextMeshPro font material, which is resolved to the
 * localization term for that material in that language.
 */
using System;
using I2.Loc;
using UnityEngine;

[Serializable]
public sealed class LocFontOverride
{
	[SerializeField]
	private string _languageName;

	[SerializeField]
	private Material _fontMaterial;

	public string GetLanguageName()
	{
		return _languageName ?? string.Empty;
	}

	public string GetFontMaterialTerm()
	{
		return LocalizeTarget_TextMeshPro_UGUI.FindTermForFontMaterial(_languageName, _fontMaterial);
	}
}
