using System;

/// <summary>
/// Serializable rarity tiers numbered 0 to 4. Serialized data keeps these numbers.
/// </summary>
[Serializable]
public enum CollectableRarity
{
	Common = 0,
	Uncommon = 1,
	Rare = 2,
	Champion = 3,
	Starter = 4
}
