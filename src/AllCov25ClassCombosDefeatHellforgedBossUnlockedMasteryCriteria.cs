/*
 * Mastery-frame unlock criterion counting clan-combination wins at covenant level 25 or higher
 * against a target of 30, with the count pulled from hellforged save data.
 */
using System;
using UnityEngine;

[Serializable]
public sealed class AllCov25ClassCombosDefeatHellforgedBossUnlockedMasteryCriteria : UnlockedMasteryCriteriaBase
{
	protected override int GetTargetUnlockCount()
	{
		return 30;
	}

	protected override int GetCurrentCount()
	{
		return this.numWins;
	}

	public override void UpdateHellforgedStatus(HellforgedMetagameSaveData hellforgedSaveData)
	{
		this.numWins = hellforgedSaveData.GetNumClanCombinationWinsAtOrAboveCovenantLevel(RequisiteCovenantLevel);
	}

	protected override string instructionsKey
	{
		get
		{
			return "MasteryFrameUnlockCriteria_AllClanCombosC25DefeatHellforgedBoss";
		}
	}

	private const int RequisiteCovenantLevel = 25;

	/// <summary>
	/// Serialized so progress persists between UpdateHellforgedStatus refreshes.
	/// </summary>
	[SerializeField]
	private int numWins;
}
