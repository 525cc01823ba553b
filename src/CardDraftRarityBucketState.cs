/*
 * Holds one bucket's remaining rarities, copied from its data and drawn at random without
 * replacement from the Rewards RNG stream.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public sealed class CardDraftRarityBucketState : IBucketState<CardDraftRarityBucketData, CollectableRarity>
{
	[SerializeField]
	private List<CollectableRarity> _rarities;

	public bool IsEmpty
	{
		get
		{
			if (_rarities != null)
			{
				return _rarities.Count == 0;
			}
			return true;
		}
	}

	public CardDraftRarityBucketState(CardDraftRarityBucketData bucketData)
	{
		Setup(bucketData);
	}

	public void Setup(CardDraftRarityBucketData bucketData)
	{
		// Copying keeps Pop from removing entries in the data's own list.
		_rarities = new List<CollectableRarity>(bucketData.Rarities);
	}

	public CollectableRarity Pop()
	{
		// Callers must check IsEmpty first, since an empty or null list cannot be indexed.
		CollectableRarity collectableRarity = _rarities[RandomManager.Range(0, _rarities.Count, RngId.Rewards)];
		// Remove deletes the first equal value, not the picked slot, so exactly one copy of that
		// rarity goes; e.g. [Common, Common, Rare] picking slot 1 leaves [Common, Rare].
		_rarities.Remove(collectableRarity);
		return collectableRarity;
	}
}
