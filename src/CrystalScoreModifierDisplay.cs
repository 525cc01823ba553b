/*
 * Shows a crystal count and the score modifier derived from it and a distance, keeping the count,
 * distance and multiplier so the tooltip can be rebuilt later.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

public sealed class CrystalScoreModifierDisplay : ScoreModifierDisplay
{
	[Space]
	[SerializeField]
	[FormerlySerializedAs("goldLabel")]
	private TMP_Text crystalLabel;

	[SerializeField]
	[LocalizedTextKey(false)]
	private string tooltipFormatKey;

	private int crystalAmount;

	private int distance;

	private float factor;

	public void SetCrystals(int crystals, int distance, ScoringData scoringData)
	{
		TextMeshProHelper.SetTextSafe(crystalLabel, LocalizationUtil.FormatNumber(crystals));
		crystalAmount = crystals;
		this.distance = distance;
		factor = scoringData.GetCrystalScoreMultiplier(distance);
		ScoreModifierData crystalScoreModifier = scoringData.GetCrystalScoreModifier(crystals, distance);
		Set(crystalScoreModifier);
	}

	protected override void RefreshTooltipContent()
	{
		if (!(tooltipProvider == null) && data != null)
		{
			// Distance is shown plus one, so a stored distance of 0 reads as 1; the tooltip is
			// built only after Set has supplied data.
			string bodyText = string.Format(tooltipFormatKey.Localize(), LocalizationUtil.FormatNumber(crystalAmount), LocalizationUtil.FormatNumber(distance + 1), LocalizationUtil.FormatNumber(factor));
			tooltipProvider.SetTooltipLocalized(GetLocalizedPointsString(), bodyText);
		}
	}
}
