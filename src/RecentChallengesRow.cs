/*
 * Displays one row of a challenge list through two IDataView Set overloads: one takes full
 * challenge data, the other only a share code. Each Set alternates the background color by row
 * index and sets the in-progress run flag; a null argument clears and hides the row instead. The
 * challenge overload also fills the creator, classes, covenant level, up to maxMutators mutator
 * icons, the entry count and the player's rank. It shows the in-progress flag only when the player
 * has no rank.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using LansaLix;

public class RecentChallengesRow : MonoBehaviour, IDataView<ChallengeData, SaveManager>, IDataView<string, SaveManager>
{
	[SerializeField] private AllGameData allGameData;

	[SerializeField] private ColorSwapper background;

	[SerializeField] private TMP_Text sharecodeLabel;
	
	[SerializeField] private GameUISelectableButton sharecodeButton;

	[SerializeField] private ChosenClassesUI classesUI;
	[SerializeField] private LayoutGroup mutatorsLayout;

	/// <summary>
	/// This is the cap on mutator icons; mutators past it are not looked up.
	/// </summary>
	[SerializeField] private int maxMutators = 3;
	
	[SerializeField] private TMP_Text creatorLabel;
	[SerializeField] private TMP_Text entriesLabel;
	[SerializeField] private TMP_Text rankLabel;

	[SerializeField] private ChallengeCovenantUI covenantLevelUI;
	[SerializeField] private Image inProgressRunFlag;

	public GameUISelectableButton Button => sharecodeButton;

	public ChallengeData challengeData { get; private set; }
	
	public string sharecode { get; private set; }			

	public void Set(ChallengeData data, SaveManager saveManager, int index)
	{
		if (data == null)
		{
			Clear();
			return;
		}
		
		gameObject.SetActive(true);
		challengeData = data;

		// Example: rows 0, 1 and 2 get colors 0, 1 and 0.
		background.SetColor(index % 2);

		var initiatorData = data.GetInitiatorData();
				
		sharecodeLabel.OrNull()?.SetTextSafe(initiatorData.ShareCode);

		creatorLabel.OrNull()?.SetTextSafe(initiatorData.GetAnalyticsPlayerFriendlyName());
		
		var startingConditions = data.GetStartingConditions();
		if (classesUI)
			classesUI.Set(allGameData.FindClassData(startingConditions.Class), allGameData.FindClassData(startingConditions.Subclass),
					startingConditions.ClassLevel, startingConditions.SubclassLevel,
					startingConditions.MainChampionIndex, startingConditions.SubChampionIndex);

		if (covenantLevelUI) {
			// A level of 0 or below hides the covenant UI, but the level is still passed to it.
			covenantLevelUI.gameObject.SetActive(startingConditions.AscensionLevel > 0);
			covenantLevelUI.SetLevel(startingConditions.AscensionLevel, startingConditions.EnabledDlcs);
		}

		if (mutatorsLayout)
		{
			var mutators = new List<RelicData>();
			
			foreach (var mutatorId in startingConditions.Mutators)
			{
				MutatorData mutatorData = allGameData.FindMutatorData(mutatorId);

				// Unknown mutator IDs are logged and skipped, and they do not count toward
				// maxMutators.
				if (mutatorData == null)
				{
					Debug.LogWarning($"Can't find MutatorData with ID {mutatorId} for featured challenge {initiatorData.ShareCode}");
					continue;
				}
				
				mutators.Add(mutatorData);
				if (mutators.Count >= maxMutators) break;
			}			
			
			// Each icon that gets created receives the shared status effect manager.
			mutatorsLayout.PopulateViewList<RelicData, RelicIconUI>(mutators)
				.ForEach(ui => ui.SetStatusEffectManager(StatusEffectManager.Instance));
		}
		
		entriesLabel.OrNull()?.SetTextSafe(data.GetLeaderboardEntryCount().ToString());

		var targetPlayerRank = data.GetTargetPlayerRank();
		// A negative rank means the player has no rank on this challenge; rank 5, for example,
		// shows "#5".
		if (targetPlayerRank > -1)
		{
			rankLabel.OrNull()?.SetTextSafe(
				targetPlayerRank > -1 ? $"#{targetPlayerRank}" : "-"
			);

			if (inProgressRunFlag)
				inProgressRunFlag.enabled = false;
		}
		else
		{
			// With no rank the label is blank, and the flag shows whether the save has a Share run
			// with this code.
			rankLabel.OrNull()?.SetTextSafe("");
			
			if (inProgressRunFlag)
			{
				var hasProgressRun = saveManager != null && saveManager.HasRun(RunType.Share, initiatorData.ShareCode, false);
				inProgressRunFlag.enabled = hasProgressRun;
			}			
		}
	}
	
	public void Set(string data, SaveManager saveManager, int index)
	{
		if (data == null)
		{
			Clear();
			return;
		}
		
		gameObject.SetActive(true);
		sharecode = data;

		background.SetColor(index % 2);
						
		sharecodeLabel.OrNull()?.SetTextSafe(sharecode);
		
		if (inProgressRunFlag)
		{
			var hasProgressRun = saveManager != null && saveManager.HasRun(RunType.Share, sharecode, false);
			inProgressRunFlag.enabled = hasProgressRun;
		}
	}
	

	/// <summary>
	/// Hides the row and drops both stored values, so challengeData and sharecode read null
	/// afterwards.
	/// </summary>
	public void Clear()
	{
		gameObject.SetActive(false);
		challengeData = null;
		sharecode = null;
	}
}
