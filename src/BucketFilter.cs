/*
 * Turns a list of ascending lower bounds into value ranges and offers each range as a filter
 * option. Each option's label is a single number or a localized range, and its value is the
 * range's lower bound. GetSelectedValue and ToString read the chosen range through GetCurrentValue
 * from the base filter. Active ranges still hide undiscovered cards, because
 * appliesToUndiscoveredCards is false.
 */
using System.Collections.Generic;
using LansaLix;
using UnityEngine;

public sealed class BucketFilter : OptionsFilter
{
	private struct Bucket
	{
		public int minValue;

		public int maxValue;
	}

	private List<Bucket> values = new List<Bucket>();

	public override bool appliesToUndiscoveredCards => false;

	public BucketFilter(List<int> minValues)
	{
		// Each range ends one below the next lower bound, and the last range covers only its own
		// bound. For example, [0, 5, 10] gives the ranges 0–4, 5–9 and 10–10.
		for (int i = 0; i < minValues.Count; i++)
		{
			values.Add(new Bucket
			{
				minValue = minValues[i],
				maxValue = ((!minValues.HasIndex(i + 1)) ? minValues[i] : (minValues[i + 1] - 1))
			});
		}
	}

	public override bool FilterCard(CardState card, SaveManager saveManager)
	{
		return false;
	}

	public override List<OptionsFilter.OptionDisplay> GetOptions()
	{
		List<OptionsFilter.OptionDisplay> list = new List<OptionsFilter.OptionDisplay>();
		for (int i = 0; i < values.Count; i++)
		{
			list.Add(new OptionsFilter.OptionDisplay(GetLabel(values[i]), null, values[i].minValue));
		}
		return list;
	}

	private string GetLabel(Bucket bucket)
	{
		// Ranges with equal bounds, such as the last one, show a single number instead of a range.
		if (bucket.minValue == bucket.maxValue)
		{
			return LocalizationUtil.FormatNumber(bucket.minValue);
		}
		return string.Format("TextFormat_ValueRange".Localize(), LocalizationUtil.FormatNumber(bucket.minValue), LocalizationUtil.FormatNumber(bucket.maxValue));
	}

	public int GetSelectedValue()
	{
		int defaultIndex = 0;
		// Passes 0 as the default index to GetCurrentValue and returns only the lower bound of the
		// chosen range.
		return GetCurrentValue(values, defaultIndex).minValue;
	}

	public override string ToString()
	{
		Bucket currentValue = GetCurrentValue(values, 0);
		return $"Bucket: {currentValue.minValue}-{currentValue.maxValue}";
	}
}
