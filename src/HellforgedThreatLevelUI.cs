/*
 * Shows a four-segment threat meter and a tooltip built from the player's crystal count measured
 * against the threat thresholds for the current distance. When pact crystals are not shown, the
 * whole object is deactivated and nothing else is set.
 */
using LansaLix;
using UnityEngine;

public class HellforgedThreatLevelUI : MonoBehaviour
{
    [SerializeField]
    SegmentedMeter meter;
    [SerializeField]
    TooltipProviderComponent tooltipProvider;

    [Space()]
    [SerializeField, LocalizedTextKey(false)]
    string tooltipTitleFormatKey;
    [SerializeField, LocalizedTextKey(false)]
    string tooltipBodyKey;

    [SerializeField, LocalizedTextKey(false)]
    string threatNoneKey;
    [SerializeField, LocalizedTextKey(false)]
    string threatLowKey;
    [SerializeField, LocalizedTextKey(false)]
    string threatModerateKey;
    [SerializeField, LocalizedTextKey(false)]
    string threatWarningKey;
    [SerializeField, LocalizedTextKey(false)]
    string threatDangerKey;

    public void Initialize(SaveManager saveManager)
    {
        bool showPactCrystals = saveManager.ShowPactCrystals();
        gameObject.SetActive(showPactCrystals);

        if (showPactCrystals)
        {
            int currentCrystals = saveManager.GetDlcSaveData<HellforgedSaveData>(DLC.Hellforged).GetCrystals();
            HellforgedThreatLevel currentThreatLevel = saveManager.GetBalanceData().GetHellforgedThreatLevelAtDistance(saveManager.GetCurrentDistance());

            // Thresholds are checked from highest to lowest, and index 0 with the "none" key
            // remains for zero or negative crystals. For example, with Low 5, Warning 10 and
            // Danger 15, 12 crystals give index 3 and the warning key. LowAmount maps to the
            // moderate key, while any positive count below it maps to the low key.
            int thresholdIndex = 0;
            string threatLevelString = threatNoneKey;
            if (currentCrystals >= currentThreatLevel.DangerAmount)
            {
                thresholdIndex = 4;
                threatLevelString = threatDangerKey;
            }
            else if (currentCrystals >= currentThreatLevel.WarningAmount)
            {
                thresholdIndex = 3;
                threatLevelString = threatWarningKey;
            }
            else if (currentCrystals >= currentThreatLevel.LowAmount)
            {
                thresholdIndex = 2;
                threatLevelString = threatModerateKey;
            }
            else if (currentCrystals > 0)
            {
                thresholdIndex = 1;
                threatLevelString = threatLowKey;
            }

            meter.OrNull()?.Initialize(thresholdIndex, 4);

            if (tooltipProvider)
            {
                // The localized title format gets the localized threat level name inserted into
                // it.
                string tooltipTitle = string.Format(tooltipTitleFormatKey.Localize(), threatLevelString.Localize());
                tooltipProvider.SetTooltipLocalized(tooltipTitle, tooltipBodyKey.Localize(), TooltipDesigner.TooltipDesignType.Default);
            }
        }
    }
}
