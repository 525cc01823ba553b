/*
 * Serialized list of rarities that makes up one bucket; states copy it, so drawing never uses up
 * the asset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public sealed class CardDraftRarityBucketData : IBucketNode<CollectableRarity>
{
	[SerializeField]
	private List<CollectableRarity> _rarities;

	public List<CollectableRarity> Rarities => _rarities;
}
