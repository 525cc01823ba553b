/*
 * Fills the run summary panel from SaveManager once in Initialize, then advances the playtime
 * label every frame. Any serialized reference left unset is skipped through OrNull rather than
 * failing.
 */
using System;
using LansaLix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RunInfo : MonoBehaviour
{
	[SerializeField]
	private TMP_Text runTypeLabel;

	[SerializeField]
	private Image shareIcon;

	[Space]
	[SerializeField]
	private ChosenClassesUI classesUI;

	[SerializeField]
	private ChallengeCovenantUI covenantUI;

	[SerializeField]
	private RunDistanceDisplay distanceUI;

	[SerializeField]
	private TMP_Text pointsLabel;

	[SerializeField]
	private TMP_Text playtimeLabel;

	[Space]
	[SerializeField]
	[LocalizedTextKey(false)]
	private string classRunKey;

	[SerializeField]
	[LocalizedTextKey(false)]
	private string customRunKey;

	[SerializeField]
	[LocalizedTextKey(false)]
	private string dailyChallengeKey;

	[SerializeField]
	[LocalizedTextKey(false)]
	private string battleModeKey;

	[SerializeField]
	[LocalizedTextKey(false)]
	private string spChallengeKey;

	[SerializeField]
	[LocalizedTextKey(false)]
	private string pointsFormatKey;

	/// <summary>
	/// Seeded from the saved run time and advanced locally; it is never written back to the save.
	/// </summary>
	private TimeSpan runTime;

	public void Initialize(SaveManager saveManager)
	{
		GameObjectUtil.OrNull(runTypeLabel)?.SetTextOrLocKey(GetRunTypeText(saveManager.GetRunType(), saveManager.GetChallengeOrShareId(), saveManager.GetSpChallengeData()));
		bool isShareRun = saveManager.GetRunType() == RunType.Share;
		GameObjectUtil.OrNull(shareIcon)?.gameObject.SetActive(isShareRun);
		GameObjectUtil.OrNull(classesUI)?.Initialize(saveManager);
		GameObjectUtil.OrNull(covenantUI)?.Refresh(saveManager);
		GameObjectUtil.OrNull(distanceUI)?.Refresh(saveManager);
		GameObjectUtil.OrNull(pointsLabel)?.SetTextSafe(string.Format(pointsFormatKey.Localize(), saveManager.GetScore().FormatNumber()));
		runTime = saveManager.GetLatestRunTime();
	}

	private void Update()
	{
		// Counts only while the label is active; at 60 frames per second, each frame adds about
		// 1/60 of a second.
		if (!playtimeLabel.IsDestroyedOrInactive())
		{
			runTime += TimeSpan.FromSeconds(Time.deltaTime);
			playtimeLabel.SetTextSafe(runTime.FormatTimeSpan());
		}
	}

	/// <summary>
	/// Returns a localization key for known run types and the share code itself for any other type;
	/// the caller passes the result to SetTextOrLocKey.
	/// </summary>
	private string GetRunTypeText(RunType runType, string sharecode, SpChallengeData spChallenge)
	{
		switch (runType)
		{
		case RunType.Class:
			// Class runs that carry single-player challenge data get the challenge label instead.
			if (!(spChallenge != null))
			{
				return classRunKey;
			}
			return spChallengeKey;
		case RunType.Custom:
			return customRunKey;
		case RunType.Daily:
			return dailyChallengeKey;
		case RunType.Matchmaker:
			return battleModeKey;
		default:
			return sharecode;
		}
	}
}
