/*
 * Picks a pip sprite for a capacity from either the mastered or the normal list and hands it to
 * SetSprite.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class CapacityMasterySpriteSelector : AbstractSpriteSelector
{
	[SerializeField] private List<Sprite> normalPips = null;
	[SerializeField] private List<Sprite> masteredPips = null;

	public void SetCapacityMastery(int capacity, bool isMastered)
	{
		SetSprite(GetSprite(capacity, isMastered));
	}

	private Sprite GetSprite(int capacity, bool isMastered)
	{
		List<Sprite> pips = isMastered ? masteredPips : normalPips;
		// Capacity is 1-based, so capacity 1 reads index 0.
		int index = capacity - 1;
		return pips.GetValueOrDefault(index);
	}
}
