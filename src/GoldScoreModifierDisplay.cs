/*
 * Shows a gold amount as a score modifier: SetGold writes the label and keeps the gold, distance
 * and multiplier for the tooltip. It then passes the scoring data's modifier to the base Set,
 * which calls the tooltip override below.
 */
using LansaLix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class GoldScoreModifierDisplay : ScoreModifierDisplay
{
    [Space]
    [SerializeField] private TMP_Text goldLabel;
    [SerializeField, LocalizedTextKey] private string tooltipFormatKey;

    private int goldAmount;
    private int distance;
    private float factor;

    public void SetGold(int gold, int distance, ScoringData scoringData)
    {
        TextMeshProHelper.SetTextSafe(goldLabel, LocalizationUtil.FormatNumber(gold));
        goldAmount = gold;
        this.distance = distance;
        // The factor must be stored before Set runs, because Set calls RefreshTooltipContent,
        // which formats it.
        factor = scoringData.GetGoldScoreMultiplier(distance);

        ScoreModifierData goldModifierData = scoringData.GetGoldScoreModifier(gold, distance);
        Set(goldModifierData);
    }

    protected override void RefreshTooltipContent()
    {
        if (tooltipProvider != null && data != null) {
            // Distance is shown one higher, so a stored distance of 0 reads as 1.
            var body = string.Format(tooltipFormatKey.Localize(), LocalizationUtil.FormatNumber(goldAmount), LocalizationUtil.FormatNumber(distance + 1), LocalizationUtil.FormatNumber(factor));
            tooltipProvider.SetTooltipLocalized(GetLocalizedPointsString(), body, TooltipDesigner.TooltipDesignType.Default);
        }
    }
}
