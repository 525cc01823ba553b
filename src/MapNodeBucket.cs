/*
 * Serves map nodes from an ordered queue of buckets: Pop draws a random node from the first
 * non-empty bucket, then drops emptied buckets, so earlier buckets run out before later ones are
 * used. When every bucket is empty, a fresh state built from the last bucket's data is appended,
 * so draws then repeat that final bucket. LoadFromFile re-resolves node references in each bucket
 * state and in lastBucket after a save is read.
 */
using System;
using System.Collections.Generic;
using LansaLix.Logging;

[Serializable]
public sealed class MapNodeBucket : IBucket<MapNodeBucketData, MapNodeData>, IFromFileLoadable
{
	[UnityEngine.SerializeField]
	private List<MapNodeBucketState> buckets;

	[UnityEngine.SerializeField]
	private MapNodeBucketData lastBucket;

	public bool AllBucketsEmpty
	{
		get
		{
			// An empty bucket list also counts as all empty.
			bool allEmpty = true;
			foreach (MapNodeBucketState bucket in buckets)
			{
				allEmpty &= bucket.IsEmpty;
			}
			return allEmpty;
		}
	}

	public MapNodeBucket()
	{
		buckets = new List<MapNodeBucketState>();
	}

	public bool LoadFromFile(AllGameData allGameData, SaveManager saveManager)
	{
		foreach (MapNodeBucketState bucket in buckets)
		{
			if (!bucket.LoadFromFile(allGameData, saveManager))
			{
				// Loading stops at the first bucket that fails to resolve its nodes.
				return false;
			}
		}
		return lastBucket.LoadFromFile(allGameData, saveManager);
	}

	public void AddBucketData(List<MapNodeBucketData> bucketData)
	{
		if (bucketData == null)
		{
			Log.Error(LogGroups.Gameplay, "Cannot init bucket with null data.");
			return;
		}
		foreach (MapNodeBucketData bucketDatum in bucketData)
		{
			buckets.Add(new MapNodeBucketState(bucketDatum));
		}
		// lastBucket is the final entry of the most recent call and is the source for refills in
		// Pop.
		lastBucket = bucketData[bucketData.Count - 1];
	}

	public MapNodeData Pop()
	{
		if (AllBucketsEmpty)
		{
			buckets.Add(new MapNodeBucketState(lastBucket));
		}
		MapNodeBucketState mapNodeBucketState = null;
		foreach (MapNodeBucketState bucket in buckets)
		{
			if (!bucket.IsEmpty)
			{
				mapNodeBucketState = bucket;
				break;
			}
		}
		if (mapNodeBucketState == null)
		{
			Log.Error(LogGroups.Gameplay, "Cannot find non-empty bucket state.");
			return null;
		}
		MapNodeData result = mapNodeBucketState.Pop();
		// Removing emptied states keeps the first non-empty bucket at the front for the next Pop.
		CleanStates();
		return result;
	}

	public void CleanStates()
	{
		buckets.RemoveAll((MapNodeBucketState bucket) => bucket.IsEmpty);
	}
}
