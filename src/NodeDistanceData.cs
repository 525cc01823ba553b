/*
 * Serializable configuration for one distance along a route: whether routes branch there, a
 * crystal requirement, a reward set given at this distance, and the battle scenarios that can
 * occur. Callers read scenarios by index or copy them all into a list they supply, and battle
 * rewards are resolved through a SaveManager only when requested.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public sealed class NodeDistanceData
{
    [SerializeField]
    [Tooltip("If true, the routes will branch and diverge.")]
    bool willBranch;
    
    [SerializeField]
    [Tooltip("For Hellforged DLC, how many crystals are required. 0 means no check occurs.")]
    [Range(0, 1000)]
    int hellforgedDlcRequiredCrystals;

	[SerializeField]
    [Tooltip("The set of rewards that are always given out at this distance.")]
	RewardNodeData battleReward;

	[SerializeField]
    [Tooltip("The scenarios (battles) that can happen at this distance.")]
	List<ScenarioData> battleDatas;

    /// <summary>
    /// Does nothing when intoList is null; the list is appended to, not cleared first.
    /// </summary>
    public void GetAllScenarioDatas(List<ScenarioData> intoList)
    {
        // Add all scenarios
        intoList?.AddRange(battleDatas);
    }

    // gets the index of a given scenario data
    public int GetIndexOfScenarioData(ScenarioData data)
    {
        // Gives -1 when data is not in the list.
        return battleDatas.IndexOf(data);
    }

    public int GetNumScenarioDatas()
    {
        return battleDatas.Count;
    }

    // get a single scenario data
    public ScenarioData GetScenarioData(int scenarioIndex)
    {
        // The index is checked against the bounds 0 and Count-1, and anything that fails the check
        // yields null instead of throwing.
        if (CoreUtil.INRANGE(scenarioIndex, 0, battleDatas.Count-1))
        {
            return battleDatas[scenarioIndex];
        }

        return null;
    }

    public List<GrantableRewardData> GetBattleRewards(SaveManager saveManager)
    {
        // Null when no battleReward is assigned.
        return battleReward?.GetGrantableRewards(saveManager);
    }

    public bool WillBranch()
    {
        return willBranch;
    }

    public int GetHellforgedDlcRequiredCrystals()
    {
        return hellforgedDlcRequiredCrystals;
    }
}
