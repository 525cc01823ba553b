/*
 * Serialized asset that holds a list of relic data and returns that list itself from GetDataList.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "RelicDataList", menuName = "Hades/RelicDataList", order = 2207)]
public class RelicDataList : ScriptableObject
{
	public List<RelicData> GetDataList()
	{
		return this.relicList;
	}

	[SerializeField]
	private List<RelicData> relicList;
}
