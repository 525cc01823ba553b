/*
 * Deals card rarities out of a queue of buckets, each a bag drawn without replacement. Pop draws
 * from the first non-empty bucket and then drops emptied buckets, so buckets are used up in the
 * order they were added. Once every bucket is spent, the last bucket passed to AddBucketData is
 * refilled and used for all later draws.
 */
using System;
using System.Collections.Generic;
using LansaLix.Logging;
using UnityEngine;

[Serializable]
public sealed class CardDraftRarityBucket : IBucket<CardDraftRarityBucketData, CollectableRarity>
{
	[SerializeField]
	private List<CardDraftRarityBucketState> _buckets;

	[SerializeField]
	private CardDraftRarityBucketData _lastBucket;

	public bool AllBucketsEmpty
	{
		get
		{
			bool allEmpty = true;
			foreach (CardDraftRarityBucketState bucket in _buckets)
			{
				// With no buckets at all this stays true, so a fresh instance counts as all empty.
				allEmpty &= bucket.IsEmpty;
			}
			return allEmpty;
		}
	}

	public CardDraftRarityBucket()
	{
		_buckets = new List<CardDraftRarityBucketState>();
	}

	public void AddBucketData(List<CardDraftRarityBucketData> bucketData)
	{
		if (bucketData == null)
		{
			Log.Error(LogGroups.Gameplay, "Cannot init CardDraftRarityBucket with null data.");
			return;
		}
		foreach (CardDraftRarityBucketData bucketDatum in bucketData)
		{
			_buckets.Add(new CardDraftRarityBucketState(bucketDatum));
		}
		// An empty but non-null list adds nothing and then throws here on index -1.
		_lastBucket = bucketData[bucketData.Count - 1];
	}

	public CollectableRarity Pop()
	{
		if (AllBucketsEmpty)
		{
			// E.g. for data [A, B]: once A and B are drawn out, each refill copies B.
			_buckets.Add(new CardDraftRarityBucketState(_lastBucket));
		}
		CardDraftRarityBucketState cardDraftRarityBucketState = null;
		foreach (CardDraftRarityBucketState bucket in _buckets)
		{
			if (!bucket.IsEmpty)
			{
				cardDraftRarityBucketState = bucket;
				break;
			}
		}
		if (cardDraftRarityBucketState == null)
		{
			Log.Error(LogGroups.Gameplay, "Cannot find non-empty CardBucketState.");
			// Common is returned only as a logged fallback.
			return CollectableRarity.Common;
		}
		CollectableRarity result = cardDraftRarityBucketState.Pop();
		CleanStates();
		return result;
	}

	public void CleanStates()
	{
		// Dropping empty buckets keeps the next bucket with rarities at the front.
		_buckets.RemoveAll((CardDraftRarityBucketState bucket) => bucket.IsEmpty);
	}
}
