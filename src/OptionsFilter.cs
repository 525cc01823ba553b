/*
 * Base for filters chosen from a fixed list of options. The option index is stored here, and
 * subclasses map it to a value through GetCurrentValue, optionally skipping leading extra entries
 * through an offset.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class OptionsFilter : Filter
{
	/// <summary>
	/// Describes one option as text or as a sprite; each constructor sets one of the two and leaves
	/// the other null.
	/// </summary>
	public struct OptionDisplay
	{
		public string label;

		public Sprite sprite;

		public string tooltipContent;

		public int value;

		public OptionDisplay(string label, string tooltipContent = null, int value = 0)
		{
			this.label = label;
			sprite = null;
			this.tooltipContent = tooltipContent;
			this.value = value;
		}

		public OptionDisplay(Sprite sprite, string tooltipContent = null, int value = 0)
		{
			label = null;
			this.sprite = sprite;
			this.tooltipContent = tooltipContent;
			this.value = value;
		}
	}

	public int optionIndex { get; set; }

	public abstract List<OptionDisplay> GetOptions();

	protected T GetCurrentValue<T>(List<T> options, int offset = 0)
	{
		// Example: optionIndex 3 with offset 1 reads options[2]; an index that falls outside the
		// list returns default(T), such as null for classes or false for bool.
		int valueIndex = optionIndex - offset;
		if (CoreUtil.INRANGE(valueIndex, 0, options.Count - 1))
		{
			return options[valueIndex];
		}
		return default(T);
	}
}
