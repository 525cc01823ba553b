/*
 * Keeps a card's integer counters, keyed first by duration bucket and then by tracked value type,
 * and treats a missing counter as zero. The constructor creates a bucket for every EntryDuration
 * enum value, so later lookups by duration find one. UpdateTurnStats copies this turn's counts
 * into the PreviousTurn bucket and empties the current turn. UpdateBattleStats empties the
 * ThisTurn, PreviousTurn and ThisBattle buckets. Reset zeroes every stored counter but keeps its
 * key.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class CardStatsEntry
{
	/// <summary>
	/// Scratch lists that Reset uses to take a copy of dictionary keys, since assigning into a
	/// Dictionary while enumerating its Keys throws; being static, they are shared by every
	/// instance.
	/// </summary>
	private static List<CardStatistics.EntryDuration> durationKeyList = new List<CardStatistics.EntryDuration>(8);
	private static List<CardStatistics.TrackedValueType> trackedValueKeyList = new List<CardStatistics.TrackedValueType>(8);

	private Dictionary<CardStatistics.EntryDuration, Dictionary<CardStatistics.TrackedValueType, int>> entryValues = new Dictionary<CardStatistics.EntryDuration, Dictionary<CardStatistics.TrackedValueType, int>>();

	public CardStatsEntry()
	{
		foreach (CardStatistics.EntryDuration efforteach in Enum.GetValues(typeof(CardStatistics.EntryDuration)))
		{
			entryValues[efforteach] = new Dictionary<CardStatistics.TrackedValueType, int>();
		}
	}

	/// <summary>
	/// Unlike UpdateBattleStats, this keeps each key and sets its value to 0; GetValue reads 0 in
	/// both cases.
	/// </summary>
	public void Reset()
	{
		durationKeyList.Clear();
		durationKeyList.AddRange( entryValues.Keys );
		foreach (CardStatistics.EntryDuration durationKey in durationKeyList)
		{
			// Cleared for each bucket so that keys from the previous bucket are not zeroed against
			// this one.
			trackedValueKeyList.Clear();
			trackedValueKeyList.AddRange( entryValues[durationKey].Keys );
			foreach (CardStatistics.TrackedValueType trackedValueKey in trackedValueKeyList)
			{
				entryValues[durationKey][trackedValueKey] = 0;
			}
		}
	}

    /// <summary>
    /// Reading a counter that has no entry inserts one with value 0, so a read can add keys to a
    /// bucket.
    /// </summary>
    public int GetValue(CardStatistics.TrackedValueType trackedValue, CardStatistics.EntryDuration entryDuration)
	{
		Dictionary<CardStatistics.TrackedValueType, int> values = entryValues[entryDuration];
		if (!values.ContainsKey(trackedValue))
		{
			values[trackedValue] = 0;
		}

		return values[trackedValue];
	}

	/// <summary>
	/// With the defaults this adds 1 to the ThisTurn bucket: two calls on an empty bucket give 2. A
	/// negative amount lowers the count.
	/// </summary>
	public void IncrementValue( CardStatistics.TrackedValueType trackedValue, int additionalAmount = 1, CardStatistics.EntryDuration entryDuration = CardStatistics.EntryDuration.ThisTurn)
	{
		Dictionary<CardStatistics.TrackedValueType, int> values = entryValues[entryDuration];
		if (!values.ContainsKey(trackedValue))
		{
			values[trackedValue] = 0;
		}

		values[trackedValue] += additionalAmount;
	}

	public void UpdateTurnStats()
	{
		// reset last turn's count
		entryValues[CardStatistics.EntryDuration.PreviousTurn].Clear();

		// cache their counts
		Dictionary<CardStatistics.TrackedValueType, int> values = entryValues[CardStatistics.EntryDuration.ThisTurn];
		// Example: ThisTurn {A:3, B:1} becomes PreviousTurn {A:3, B:1}, and ThisTurn then becomes
		// empty. Writing to PreviousTurn during this loop is allowed because it is a different
		// dictionary from the one being enumerated.
		foreach (KeyValuePair<CardStatistics.TrackedValueType, int> value in values)
		{
			SetValue( value.Key, value.Value, CardStatistics.EntryDuration.PreviousTurn);
		}

		// reset this turn's count
		values.Clear();
	}

	/// <summary>
	/// Only these three buckets are emptied; a bucket for any other EntryDuration value keeps its
	/// counts.
	/// </summary>
	public void UpdateBattleStats()
	{
		// reset this turn's count
		entryValues[CardStatistics.EntryDuration.ThisTurn].Clear();

		// reset last turn's count
		entryValues[CardStatistics.EntryDuration.PreviousTurn].Clear();

		// reset this combat's count
		entryValues[CardStatistics.EntryDuration.ThisBattle].Clear();
	}

	/// <summary>
	/// Overwrites the stored count rather than adding to it, which is how UpdateTurnStats copies
	/// counts across.
	/// </summary>
	private void SetValue(CardStatistics.TrackedValueType trackedValue, int value, CardStatistics.EntryDuration entryDuration)
	{
		Dictionary<CardStatistics.TrackedValueType, int> values = entryValues[entryDuration];
		if (!values.ContainsKey(trackedValue))
		{
			values[trackedValue] = 0;
		}

		values[trackedValue] = value;
	}
}
