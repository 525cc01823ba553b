/*
 * Shows remaining gold and the score it adds in two labels, using the gold score modifier from the
 * balance scoring data for the given battle distance. An optional tooltip lists gold, distance
 * plus one and the gold multiplier.
 */
using TMPro;
using UnityEngine;

public class GoldScoreRow : MonoBehaviour
{
    [SerializeField]
    private BalanceData balanceData;

    [SerializeField]
    private TMP_Text goldCountLabel;

    [SerializeField]
    private TMP_Text scoreLabel;

    [SerializeField]
    private TooltipProviderComponent tooltipProvider;

    [Space]
    [SerializeField, LocalizedTextKey(false)]
    private string remainingGoldKey;

    [SerializeField, LocalizedTextKey(false)]
    private string tooltipFormatKey;

    public void SetGold(int gold, int distance)
    {
        // The gold amount goes through the GoldFormat key, then is joined to the localized
        // remaining-gold caption by the colon text format.
        string formattedGoldAmt = LocalizationUtil.LocalizeWithNumber("GoldFormat", gold);
        string remainingGoldText = string.Format("TextFormat_Colon".Localize(), remainingGoldKey.Localize(), formattedGoldAmt);
        GameObjectUtil.OrNull(goldCountLabel).SetTextSafe(remainingGoldText);

        // The modifier's scoreValue is rounded and formatted with the Add function, so the label
        // reads as a value added to the score.
        string goldScoreText = LocalizationUtil.FormatNumberWithFunction(Mathf.RoundToInt(balanceData.GetScoringData().GetGoldScoreModifier(gold, distance).scoreValue), ScoreModifierData.Function.Add);
        GameObjectUtil.OrNull(scoreLabel)?.SetTextSafe(goldScoreText);

        if (tooltipProvider != null)
        {
            float multiplier = balanceData.GetScoringData().GetGoldScoreMultiplier(distance);
            // As in the currency row, a distance of 3 is shown in the tooltip as 4.
            string tooltipText = string.Format(tooltipFormatKey.Localize(), LocalizationUtil.FormatNumber(gold), LocalizationUtil.FormatNumber(distance + 1), LocalizationUtil.FormatNumber(multiplier));
            tooltipProvider.SetTooltipLocalized(null, tooltipText);
        }
    }
}
