/*
 * Tracks the nodes still left to draw from one bucket: Setup copies the bucket data's nodes and
 * records their IDs, Pop removes a random one from both lists, and only the IDs are serialized, so
 * LoadFromFile rebuilds the remaining nodes from game data after a save is read.
 */
using System;
using System.Collections.Generic;
using LansaLix.Logging;

[Serializable]
public sealed class MapNodeBucketState : IBucketState<MapNodeBucketData, MapNodeData>, IFromFileLoadable
{
	[UnityEngine.SerializeField]
	private List<string> mapNodeIds = new List<string>();

	/// <summary>
	/// Not serialized; it is filled by Setup or by LoadFromFile.
	/// </summary>
	private List<MapNodeData> mapNodes = new List<MapNodeData>();

	public bool IsEmpty
	{
		get
		{
			if (mapNodes != null)
			{
				return mapNodes.Count == 0;
			}
			return true;
		}
	}

	public MapNodeBucketState(MapNodeBucketData bucketData)
	{
		Setup(bucketData);
	}

	public void Setup(MapNodeBucketData bucketData)
	{
		// The nodes are copied, so popping never changes the bucket data's own list.
		mapNodes = new List<MapNodeData>(bucketData.MapNodes);
		mapNodeIds = new List<string>(mapNodes.Count);
		foreach (MapNodeData mapNode in mapNodes)
		{
			mapNodeIds.Add(mapNode.GetID());
		}
	}

	public MapNodeData Pop()
	{
		// The index comes from the Rewards random stream; with three nodes left it is 0, 1 or 2.
		int index = RandomManager.Range(0, mapNodes.Count, RngId.Rewards);
		MapNodeData result = mapNodes[index];
		// mapNodeIds is kept in step with mapNodes, so a reload restores only the nodes not yet drawn.
		mapNodes.RemoveAt(index);
		mapNodeIds.RemoveAt(index);
		return result;
	}

	public bool LoadFromFile(AllGameData allGameData, SaveManager saveManager)
	{
		// After deserialization this field may be null, so it is recreated before it is refilled.
		mapNodes = mapNodes ?? new List<MapNodeData>();
		mapNodes.Clear();
		foreach (string mapNodeId in mapNodeIds)
		{
			MapNodeData mapNodeData = allGameData.FindMapNodeData(mapNodeId);
			if (mapNodeData == null)
			{
				Log.Error(LogGroups.Save, "Failed to find map node with ID " + mapNodeId + " while loading save file.");
				return false;
			}
			mapNodes.Add(mapNodeData);
		}
		return true;
	}
}
