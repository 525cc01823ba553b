/*
 * Holds one authored list of map nodes together with their IDs, so that after deserialization
 * LoadFromFile can rebuild the node list by looking up each ID in the game data; it stops and
 * returns false at the first ID it cannot find.
 */
using System;
using System.Collections.Generic;
using LansaLix.Logging;

[Serializable]
public sealed class MapNodeBucketData : IBucketNode<MapNodeData>, IFromFileLoadable
{
	[UnityEngine.SerializeField]
	private List<MapNodeData> mapNodes = new List<MapNodeData>();

	[UnityEngine.SerializeField]
	[UnityEngine.HideInInspector]
	private List<string> mapNodeIds = new List<string>();

	public List<MapNodeData> MapNodes => mapNodes;

	public MapNodeBucketData(List<MapNodeData> data)
	{
		mapNodes = data;
		// IDs are captured in the same order as the nodes, and the passed list itself is kept as
		// mapNodes.
		mapNodeIds = new List<string>(mapNodes.Count);
		foreach (MapNodeData mapNode in mapNodes)
		{
			mapNodeIds.Add(mapNode.GetID());
		}
	}

	public bool LoadFromFile(AllGameData allGameData, SaveManager saveManager)
	{
		// The node list is rebuilt from the saved IDs alone.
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
