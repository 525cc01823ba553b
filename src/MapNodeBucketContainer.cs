/*
 * Describes one authored group of map node buckets and the conditions under which it applies: a
 * map distance range, a required DLC, and a required or excluded relic. Initialize builds a
 * runtime MapNodeBucket from the reorderable list, and the predicates below are separate checks
 * that a caller combines.
 */
using System;
using System.Collections.Generic;
using LansaLix;

[Serializable]
public sealed class MapNodeBucketContainer
{
	[Serializable]
	private class MapNodeBucketContainerList : Malee.ReorderableArray<MapNodeBucketData>
	{
	}

	[UnityEngine.SerializeField]
	private string id;

	/// <summary>
	/// FormerlySerializedAs keeps data that was saved under the old field name.
	/// </summary>
	[UnityEngine.SerializeField]
	[UnityEngine.Serialization.FormerlySerializedAs("requiredCovenant")]
	private RelicData requiredCovenantOrMutator;

	[UnityEngine.SerializeField]
	private RelicData excludedCovenantOrMutator;

	[UnityEngine.SerializeField]
	private DLC requiredDlc;

	/// <summary>
	/// Both ends are inclusive: with the default 0 to 100, a distance of 100 is in range and 101 is
	/// not.
	/// </summary>
	[UnityEngine.SerializeField]
	private UnityEngine.Vector2 mapRange = new UnityEngine.Vector2(0f, 100f);

	[Malee.Reorderable]
	[UnityEngine.SerializeField]
	private MapNodeBucketContainerList mapNodeBucketContainerList;

	public MapNodeBucket Bucket { get; private set; }

	public void Initialize()
	{
		Bucket = new MapNodeBucket();
		// The bucket gets a new list holding the same bucket data objects.
		Bucket.AddBucketData(new List<MapNodeBucketData>(mapNodeBucketContainerList));
	}

	public void CollectAllPossibleRewardDatas(HashSet<GrantableRewardData> intoSet)
	{
		foreach (MapNodeBucketData mapNodeBucketContainer in mapNodeBucketContainerList)
		{
			foreach (MapNodeData mapNode in mapNodeBucketContainer.MapNodes)
			{
				// Null entries in a bucket's node list are skipped.
				if (!(mapNode == null))
				{
					mapNode.CollectAllPossibleRewardDatas(intoSet);
				}
			}
		}
	}

	public bool DistanceInRange(int distance)
	{
		if (distance >= mapRange.x)
		{
			return distance <= mapRange.y;
		}
		return false;
	}

	public bool HasRequiredDlcs(List<DLC> enabledDlcs)
	{
		if (requiredDlc == DLC.None)
		{
			return true;
		}
		// When a DLC is required, a null enabled list yields false.
		return enabledDlcs?.Contains(requiredDlc) ?? false;
	}

	public bool HasRequiredCovenantOrMutator(List<RelicState> relicStates)
	{
		if (requiredCovenantOrMutator == null)
		{
			return true;
		}
		// A null relic list is treated as empty, so a required relic is then missing and false is
		// returned.
		relicStates = relicStates ?? new List<RelicState>();
		foreach (RelicState relicState in relicStates)
		{
			if (relicState.GetRelicDataID() == requiredCovenantOrMutator.GetID())
			{
				return true;
			}
		}
		return false;
	}

	public bool HasExcludedCovenantOrMutator(List<RelicState> relicStates)
	{
		if (excludedCovenantOrMutator == null)
		{
			return false;
		}
		// A null list is treated as empty here too, so nothing is excluded.
		relicStates = relicStates ?? new List<RelicState>();
		foreach (RelicState relicState in relicStates)
		{
			if (relicState.GetRelicDataID() == excludedCovenantOrMutator.GetID())
			{
				return true;
			}
		}
		return false;
	}
}
