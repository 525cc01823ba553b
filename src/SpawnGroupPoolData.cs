using System.Collections.Generic;
using Malee;
using UnityEngine;

/// <summary>
/// This object contains a set of possible spawn groups that can be selected from to act as a wave.
/// This is used by Encounters during a battle
/// </summary>
[System.Serializable]
public class SpawnGroupPoolData
{
	[System.Serializable]
	public class SpawnGroupDataList : ReorderableArray<SpawnGroupData> {}

	/// <summary>
	/// The possible group of characters that could spawn.
	/// Usually just a single one, but may be multiple to provide variety every battle
	/// </summary>
	[SerializeField][Reorderable(null, "Spawn Group", null)]
    private SpawnGroupDataList possibleGroups = new SpawnGroupDataList();

	/// <summary>
	/// Reports the number of configured groups in the pool.
	/// </summary>
	public int GetNumGroups()
	{
		return possibleGroups.Length;
	}

	/// <summary>
	/// Gets a random group to spawn
	/// </summary>
    public SpawnGroupData GetRandomGroup()
	{
		// Uses the Spawning random stream, so wave choice draws from a different stream than the
		// music pick.
		int groupIndex = RandomManager.Range(0, possibleGroups.Length, RngId.Spawning);
		return possibleGroups[groupIndex];
	}

	/// <summary>
	/// Adds all referenced character data objects within all spawn groups to collected.
	/// </summary>
	public void CollectReferencedCharacters(ICollection<CharacterData> collected)
	{
		// Goes through every possible group, not only ones that may be picked, so all characters
		// the pool could spawn are collected.
		foreach (SpawnGroupData spawnGroupData in possibleGroups)
		{
			spawnGroupData.CollectReferencedCharacters(collected);
		}
	}
}
