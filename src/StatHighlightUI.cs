/*
 * Shows one stat comparison result as a header, two lines of stat text and a random icon. Set
 * chooses friend or personal wording and a header from the comparison and result types.
 * ResetAnimation and AnimateInCoroutine scale the element in from zero to full size, and Clear
 * hides it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using DG.Tweening;
using LansaLix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class StatHighlightUI : MonoBehaviour
{
	[SerializeField] private Image icon;
	[SerializeField] private TMP_Text statLabel;
	[SerializeField] private TMP_Text headerLabel;
	[SerializeField] private Color statTextColor;

	[Header("Sprites")]
	[SerializeField] private List<Sprite> positiveSprites;
	[SerializeField] private List<Sprite> negativeSprites;

	[Header("Stat loc keys")]
	[SerializeField, LocalizedTextKey] private string statFormatKey;
	[SerializeField, LocalizedTextKey] private string friendComparisonFormatKey;
	[SerializeField, LocalizedTextKey] private string personalImprovementFormatKey;

	[Header("Header loc keys")]
	[SerializeField, LocalizedTextKey] private string betterPersonalHeaderKey;
	[SerializeField, LocalizedTextKey] private string worsePersonalHeaderKey;
	[SerializeField, LocalizedTextKey] private string betterThanFriendHeaderKey;
	[SerializeField, LocalizedTextKey] private string worseThanFriendHeaderKey;

	
	public void Set(IStatComparisonResult data, RunAggregateData runAggregateData, AllGameData allGameData)
	{
		gameObject.SetActive(true);

		bool isFriendComparison = data.GetComparisonType() == StatComparisonType.Friend;
		bool isBetterThanOther = data.GetResultType() == StatResultType.Better;

		var stringBuilder = new StringBuilder();
		// For a friend comparison, the stat name is a format string filled with the title of the
		// run's main class. If no class is found, the null title formats as empty text.
		string statName = isFriendComparison ? string.Format(data.GetStatName(), allGameData.FindClassData(runAggregateData.GetMainClassID())?.GetTitle()) : data.GetStatName();

		// The first line is the stat name and the current value wrapped in the stat colour,
		// followed by a line break.
		stringBuilder.AppendFormat(statFormatKey.Localize(), statName, ColorStat(data.GetCurrentValueLocalized()));
		stringBuilder.AppendLine();

		string headerKey = null;

		if (isFriendComparison) {
			stringBuilder.AppendFormat(friendComparisonFormatKey.Localize(), data.GetCompareFriend(), ColorStat(data.GetCompareValueLocalized()));
			headerKey = isBetterThanOther ? betterThanFriendHeaderKey : worseThanFriendHeaderKey;
		}
		else {
			// A personal comparison is shown in italics, and its compare value is not coloured.
			stringBuilder.Append("<i>");
			stringBuilder.AppendFormat(personalImprovementFormatKey.Localize(), data.GetCompareValueLocalized());
			stringBuilder.Append("</i>");
			headerKey = isBetterThanOther ? betterPersonalHeaderKey : worsePersonalHeaderKey;
		}

		// The header label is optional; without it, only the stat text is written.
		if (headerLabel.OrNull() is { } label) {
			TextMeshProHelper.SetTextSafe(label, headerKey.Localize());
		}
		TextMeshProHelper.SetTextSafe(statLabel, stringBuilder.ToString());

		// Any result type other than Worse uses the positive sprites.
		var sprites = data.GetResultType() == StatResultType.Worse ? negativeSprites : positiveSprites;
		if (!sprites.IsNullOrEmpty()) {
			icon.sprite = sprites.RandomElement(RngId.NonDeterministic);
		}
		else {
			// With no sprites to choose from, the icon object is hidden instead.
			icon.gameObject.SetActive(false);
		}
	}

	private string ColorStat(string stat)
	{
		// For example, a pure white statTextColor produces <color=#FFFFFF>value</color>.
		return $"<color=#{ColorUtility.ToHtmlStringRGB(statTextColor)}>{stat}</color>";
	}

	public void Clear()
	{
		gameObject.SetActive(false);
	}

	public IEnumerator AnimateInCoroutine(float duration)
	{
		yield return transform.DOScale(1f, duration).SetEase(Ease.OutBack).WaitForCompletion();
	}

	public void ResetAnimation()
	{
		GameObjectUtil.SetScale(transform, 0f, 0.5f);
	}
}
