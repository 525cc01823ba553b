/*
 * Asset that maps each color role to a default color and alternate colors for two color-blind
 * modes. GetColor applies the player's mode only to entries marked remappable, and both lookups
 * fall back to white for roles missing from the dictionary.
 */
using System;
using RotaryHeart.Lib.SerializableDictionary;
using UnityEngine;

[CreateAssetMenu(menuName = "Hades/ColorDisplayData", order = 2408)]
public sealed class ColorDisplayData : ScriptableObject
{
	[Serializable]
	public sealed class ColorDictionary : SerializableDictionaryBase<ColorType, ColorEntry>
	{
	}

	public enum ColorType
	{
		Default,
		Positive,
		Negative,
		Persistent,
		Trigger
	}

	[Serializable]
	public struct ColorEntry
	{
		public bool isRemappable;

		public Color defaultColor;

		public Color redGreenAlternateColor;

		public Color blueYellowAlternateColor;
	}

	[SerializeField]
	private ColorDictionary colorDictionary;

	public Color GetColor(ColorType colorType, PreferencesManager.AccessibilityColorMode accessibilityColorMode)
	{
		if (colorDictionary.TryGetValue(colorType, out var value))
		{
			// An entry not marked remappable, or a mode not listed in this switch, gets its
			// default color.
			if (value.isRemappable)
			{
				switch (accessibilityColorMode)
				{
				case PreferencesManager.AccessibilityColorMode.Default:
					return value.defaultColor;
				case PreferencesManager.AccessibilityColorMode.BlueYellow:
					return value.blueYellowAlternateColor;
				case PreferencesManager.AccessibilityColorMode.RedGreen:
					return value.redGreenAlternateColor;
				}
			}
			return value.defaultColor;
		}
		return Color.white;
	}

	/// <summary>
	/// Ignores the accessibility mode entirely.
	/// </summary>
	public Color GetDefaultColor(ColorType colorType)
	{
		Color result = Color.white;
		if (colorDictionary.TryGetValue(colorType, out var value))
		{
			result = value.defaultColor;
		}
		return result;
	}
}
