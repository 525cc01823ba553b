/*
 * Asset listing reward data, creatable from the editor's asset menu.
 */
using UnityEngine;
using System.Collections.Generic;

using LansaLix;

[CreateAssetMenu(menuName = "Hades/Rewards/RewardDataList")]
public class RewardDataList : ScriptableObject
{
	public List<RewardData> Rewards;
}
