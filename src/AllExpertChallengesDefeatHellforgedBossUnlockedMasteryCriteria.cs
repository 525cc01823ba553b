/*
 * Mastery-frame unlock criterion whose progress is the count from GetNumSpChallengeBossDefeats in
 * the hellforged save data, measured against a target of 25.
 */
using System;
using UnityEngine;

[Serializable]
public sealed class AllExpertChallengesDefeatHellforgedBossUnlockedMasteryCriteria : UnlockedMasteryCriteriaBase
{
	protected override string instructionsKey
	{
		get
		{
			return "MasteryFrameUnlockCriteria_AllExpertChallengesDefeatHellforgedBoss";
		}
	}

	protected override int GetTargetUnlockCount()
	{
		return 25;
	}

	protected override int GetCurrentCount()
	{
		return this.spChallengeWins;
	}

	public override void UpdateHellforgedStatus(HellforgedMetagameSaveData hellforgedMetagameSaveData)
	{
		this.spChallengeWins = hellforgedMetagameSaveData.GetNumSpChallengeBossDefeats();
	}

	/// <summary>
	/// Changes only when UpdateHellforgedStatus runs.
	/// </summary>
	[SerializeField]
	private int spChallengeWins;
}
