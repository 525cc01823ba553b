/*
 * Asset that lists boss character variants and picks one, either by a wrapping index or at random
 * from a given RNG stream, and can report every listed character to a collector.
 */
using System;
using System.Collections.Generic;
using Malee;
using UnityEngine;

[CreateAssetMenu(fileName = "BossVariantSpawnData", menuName = "Hades/BossVariantSpawnData", order = 2308)]
public sealed class BossVariantSpawnData : ScriptableObject
{
	[Serializable]
	private sealed class CharacterContainer : ReorderableArray<CharacterData>
	{
	}

	[SerializeField]
	[Reorderable]
	private CharacterContainer bossVariants = new CharacterContainer();

	public CharacterData GetBossAtIndex(int index)
	{
		// Wraps the index, e.g. with 3 variants index 4 returns variant 1; an empty list makes the
		// modulo throw.
		index %= bossVariants.Count;
		return bossVariants[index];
	}

	public CharacterData GenerateRandomBoss(RngId rngId)
	{
		return CoreUtil.RandomElement(bossVariants, rngId);
	}

	public void CollectReferencedCharacters(ICollection<CharacterData> collected)
	{
		if (bossVariants == null)
		{
			return;
		}
		foreach (CharacterData bossVariant in bossVariants)
		{
			// Duplicate entries are added as often as they appear; the collection type decides
			// whether they are kept.
			collected.Add(bossVariant);
		}
	}
}
