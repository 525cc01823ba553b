/*
 * Fills one score row for a currency. The label shows the amount and the rounded score that the
 * balance scoring data gives for that amount and battle distance, and an optional tooltip explains
 * the multiplier.
 */
using LansaLix;
using TMPro;
using UnityEngine;

public class CurrencyScoreRow : MonoBehaviour
{
    [SerializeField]
    private BalanceData balanceData;

    [SerializeField]
    private MerchantData.Currency currency;

    [SerializeField]
    private TMP_Text label;

    [SerializeField]
    private TooltipProviderComponent tooltipProvider;

    [Space]
    [SerializeField, LocalizedTextKey(false)]
    private string currencyPointsFormatKey;

    [SerializeField, LocalizedTextKey(false)]
    private string tooltipFormatKey;

    public void Set(int amount, int distance)
    {
        // The score is rounded to a whole number before display, so a raw score of 12.5 shows as
        // 12 under Mathf's round-half-to-even.
        int currencyScore = Mathf.RoundToInt(balanceData.GetScoringData().GetScoreForCurrency(currency, amount, distance));
        string text = string.Format(currencyPointsFormatKey.Localize(), LocalizationUtil.FormatNumber(amount), LocalizationUtil.FormatNumber(currencyScore));
        GameObjectUtil.OrNull(label)?.SetTextSafe(text);

        if (tooltipProvider != null)
        {
            float multiplier = balanceData.GetScoringData().GetCurrencyScoreMultiplier(currency, distance);
            // The tooltip shows distance plus one, so a distance of 3 is displayed as 4; the
            // format receives the amount, that value and the multiplier in that order.
            string tooltipText = string.Format(tooltipFormatKey.Localize(), LocalizationUtil.FormatNumber(amount), LocalizationUtil.FormatNumber(distance + 1), LocalizationUtil.FormatNumber(multiplier));
            tooltipProvider.SetTooltipLocalized(null, tooltipText);
        }
    }
}
