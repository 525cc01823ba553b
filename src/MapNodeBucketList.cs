/*
 * A ScriptableObject asset holding an ordered, editor-reorderable list of map node bucket
 * containers, exposed through BucketList.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "MapNodeBucketList", menuName = "Hades/MapNodeBucketList", order = 2303)]
public sealed class MapNodeBucketList : UnityEngine.ScriptableObject
{
	[Serializable]
	public sealed class ReorderableList : Malee.ReorderableArray<MapNodeBucketContainer>
	{
	}

	[UnityEngine.SerializeField]
	[Malee.Reorderable]
	private ReorderableList mapNodeBucketList;

	public ReorderableList BucketList => mapNodeBucketList;
}
