/*
 * Displays one run in a run history list. Set fills the row from a RunAggregateData, or hides it
 * through Clear when the data or either class cannot be resolved. Callers then read the run back
 * through GetRunData and detect presses on the info button through WasRunSummaryButtonTriggered.
 */
using LansaLix;
using LansaLix.Loading;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RunAggregateDataRow : MonoBehaviour, IDataView<RunAggregateData>, IDataViewBase
{
	[SerializeField] private AllGameData allGameData;
	[SerializeField] private ColorSwapper background;
	[SerializeField] private TMP_Text dateLabel;
	[SerializeField] private TMP_Text runTypeLabel;
	[SerializeField] private ClassIconUI mainClanUI;
	[SerializeField] private ClassIconUI subClanUI;
	[SerializeField] private ChallengeCovenantUI covenantUI;
	[SerializeField] private RunDistanceDisplay distanceUI;
	[SerializeField] private TMP_Text scoreLabel;
	[SerializeField] private Image victoryIcon;
	[SerializeField] private GameUISelectableButton infoButton;

	[Space]
	[SerializeField, LocalizedTextKey(false)] private string rowRunTypeShareFormatKey;
	[SerializeField, LocalizedTextKey(false)] private string rowRunTypeClassKey;
	[SerializeField, LocalizedTextKey(false)] private string rowRunTypeCustomKey;
	[SerializeField, LocalizedTextKey(false)] private string rowRunTypeBattleModeKey;
	[SerializeField, LocalizedTextKey(false)] private string rowRunTypeDailyKey;
	[SerializeField, LocalizedTextKey(false)] private string rowRunTypeSpChallengeKey;

	private RunAggregateData runData;

	public RunAggregateData GetRunData()
	{
		return runData;
	}

	public GameUISelectableButton Button
	{
		get
		{
			return infoButton;
		}
	}

	/// <summary>
	/// Hides the row and drops its run, so GetRunData returns null afterwards.
	/// </summary>
	public void Clear()
	{
		gameObject.SetActive(false);
		runData = null;
	}

	/// <summary>
	/// Null data still passes through the lookups as null IDs and then hides the row; so does an ID
	/// that allGameData cannot resolve.
	/// </summary>
	public void Set(RunAggregateData data, int index)
	{
		ClassData mainClass = allGameData.FindClassData(data?.GetMainClassID());
		ClassData subClass = allGameData.FindClassData(data?.GetSubClassID());
		if (data == null || mainClass == null || subClass == null)
		{
			Clear();
			return;
		}
		gameObject.SetActive(true);
		runData = data;

		// Alternates the background by parity: rows 0 and 2 use color 0, rows 1 and 3 use color 1.
		background.SetColor(index % 2, 0f);

		// Set the date from milliseconds, localized to the client's timezone
		var dt = LocalizationUtil.GetDateTimeFromCultureCalendar(data.GetSaveDate());
		// "g" is the culture's short date with short time, after conversion to the local time
		// zone.
		TextMeshProHelper.SetTextSafe(dateLabel, dt.ToLocalTime().ToString("g", LocalizationUtil.CurrentCulture));

		// Set class icons
		mainClanUI.Set(mainClass);
		subClanUI.Set(subClass);

		// Set the progression level, accounting for resetting our approach count in location selection
		int distance = data.GetNumBattlesWon() + 1;
		distanceUI.Set(distance, false);

		// Set the ascension level
		int ascensionLevel = data.GetAscensionLevel();

		// Set covenant level
		covenantUI.gameObject.SetActive(ascensionLevel > 0);
		SpChallengeData spChallengeData = allGameData.FindSpChallengeData(data.GetSpChallengeId());

		covenantUI.SetLevel(ascensionLevel, data.GetStartingConditions().EnabledDlcs, false, true);

		// Set score text
		TextMeshProHelper.SetTextSafe(scoreLabel, LocalizationUtil.FormatNumber(data.GetScore()));

		// Set victory icon
		victoryIcon.gameObject.SetActive(data.GetVictory());

		string label;
		// Any run type without its own case falls to default, which shows the special challenge
		// label when a challenge ID is present and the class label otherwise. Share runs insert
		// the share code into the format.
		switch (data.GetRunTypeEnum())
		{
			default:
				if (!string.IsNullOrEmpty(data.GetSpChallengeId()))
				{
					label = rowRunTypeSpChallengeKey.Localize();
				}
				else
				{
					label = rowRunTypeClassKey.Localize();
				}
				break;
			case RunType.Share:
				label = string.Format(rowRunTypeShareFormatKey.Localize(), data.GetInitiatorData().ShareCode);
				break;
			case RunType.Daily:
				label = rowRunTypeDailyKey.Localize();
				break;
			case RunType.Matchmaker:
				label = rowRunTypeBattleModeKey.Localize();
				break;
			case RunType.Custom:
				label = rowRunTypeCustomKey.Localize();
				break;
		}
		TextMeshProHelper.SetTextSafe(runTypeLabel, label);
	}

	public bool WasRunSummaryButtonTriggered(IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		return infoButton.TryTrigger(triggeredUI, triggeredMappingID);
	}
}
