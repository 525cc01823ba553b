/*
 * Shows the score earned for one completed battle. Set(CompletedBattleRecord) hides the content
 * when the record has no score event. Otherwise it joins the score entries into tooltip text,
 * rounds the battle score and shows the trial's sin icon when a trial was on. It then hands the
 * values to SetUp and to the modifier display. SetUp fills the icon, labels and single tooltip
 * entry, and Clear hides the object and drops the record.
 */
using System.Collections.Generic;
using System.Text;
using LansaLix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BattleScoreUI : GameUISelectableWithNavigation, IDataView<CompletedBattleRecord>, IDataViewBase, ITooltipProvider
{
	[SerializeField]
	private AllGameData allGameData;

	[Space]
	[SerializeField]
	private GameObject _activeContent;

	[SerializeField]
	private ScoreModifierDisplay _scoreModifierDisplay;

	[Space]
	[SerializeField]
	private Image scoreIcon;

	[SerializeField]
	private Image trialIcon;

	[SerializeField]
	private TMP_Text eventLabel;

	[SerializeField]
	private TMP_Text scoreLabel;

	[SerializeField]
	private bool enableTooltips = true;

	/// <summary>
	/// Read through on every access, so allGameData must be assigned before Set is called with a
	/// scored record.
	/// </summary>
	private ScoringData scoringData => allGameData.GetBalanceData().GetScoringData();

	public bool tooltipsEnabled => enableTooltips;

	public TooltipSide tooltipSide => TooltipSide.Bottom;

	public float tooltipSidePivot => 0.5f;

	public float tooltipDelay => 0f;

	public GameObject activeContent => _activeContent;

	public List<TooltipContent> tooltips { get; } = new List<TooltipContent>();

	public Signal clearTooltipsSignal { get; } = new Signal();

	public ScoreModifierDisplay scoreModifierDisplay => _scoreModifierDisplay;

	public CompletedBattleRecord data { get; private set; }

	public ScoreEventData scoreEventData { get; private set; }

	public void Clear()
	{
		base.gameObject.SetActive(value: false);
		data = null;
	}

	public void Set(CompletedBattleRecord data, int index = 0)
	{
		base.gameObject.SetActive(value: true);
		this.data = data;
		// Interactable only when a record exists and has a score event; this flag also drives
		// activeContent visibility and the early return below.
		base.interactable = data != null && data.HasScoreEvent();
		if ((bool)activeContent)
		{
			activeContent.SetActive(base.interactable);
		}
		if (!base.interactable)
		{
			return;
		}
		List<ScoreEntryUI.Data> battleScoreEntries = scoringData.GetBattleScoreEntries(data);
		// Rounded once so the label, tooltip header and modifier display all show the same whole
		// number, e.g. 12.5 rounds to 12 because Mathf.RoundToInt rounds halves to even.
		int battleScore = Mathf.RoundToInt(scoringData.CalculateBattleScore(data));
		StringBuilder stringBuilder = new StringBuilder();
		foreach (ScoreEntryUI.Data item in battleScoreEntries)
		{
			stringBuilder.AppendLine(item.ToString());
		}
		// Hidden first so a reused instance doesn't keep a previous record's trial icon when this
		// record has no trial or no sin.
		if ((bool)trialIcon)
		{
			trialIcon.enabled = false;
		}
		if (data.WasTrialEnabled())
		{
			SinsData sinsData = allGameData.FindTrialData(data.trialID)?.Sin;
			if (sinsData != null && (bool)trialIcon)
			{
				trialIcon.enabled = true;
				trialIcon.sprite = sinsData.GetIcon();
			}
		}
		SetUp(scoringData.GetData(data.scoreEvent), battleScore, stringBuilder.ToString());
		scoreModifierDisplay?.Set(new ScoreModifierData
		{
			scoreValue = battleScore,
			function = ScoreModifierData.Function.Add
		});
	}

	/// <summary>
	/// This overload only toggles visibility and interactability; it fills no icons, labels or
	/// tooltips and leaves data and scoreEventData unchanged.
	/// </summary>
	public void Set(ScoreEventData data)
	{
		base.gameObject.SetActive(value: true);
		base.interactable = data != null;
		if ((bool)activeContent)
		{
			activeContent.SetActive(base.interactable);
		}
	}

	private void SetUp(ScoreEventData scoreData, int score, string tooltipText)
	{
		scoreEventData = scoreData;
		if ((bool)scoreIcon)
		{
			scoreIcon.sprite = scoreData.icon;
		}
		string scoreEventKey = ScoringData.GetScoreEventKey(scoreData);
		string scoreText = LocalizationUtil.FormatNumberWithFunction(score, ScoreModifierData.Function.Add);
		// Rebuilt on each SetUp, so at most one tooltip entry exists; with tooltips disabled the
		// list stays empty.
		tooltips.Clear();
		if (enableTooltips)
		{
			// When a score label exists the number is already visible, so the tooltip gets no
			// header; otherwise the formatted score becomes the header.
			string header = (scoreLabel ? null : scoreText);
			tooltips.Add(new TooltipContent(header, tooltipText));
		}
		if (eventLabel != null)
		{
			TextMeshProHelper.SetLocKey(eventLabel, scoreEventKey);
		}
		if (scoreLabel != null)
		{
			TextMeshProHelper.SetTextSafe(scoreLabel, scoreText);
		}
	}
}
