/*
 * Builds a temporary upgrade from the effect's card upgrade data and hands it to the card manager
 * to attach to the next drawn card. It cannot run in preview mode or after the boss is dead. The
 * tooltip helpers list the upgrade's status ids. A tip key is returned only when the upgrade
 * changes unit stats.
 */
using System.Collections;
using System.Collections.Generic;

public sealed class CardEffectAddTempCardUpgradeToNextDrawnCard :CardEffectBase, ICardEffectTipTooltip {
    public override bool CanPlayAfterBossDead => false;
    public override bool CanApplyInPreviewMode => false;

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams) {
        CardUpgradeState cardUpgradeState = new CardUpgradeState();
        // The upgrade is built now but only takes effect when the card manager applies it on the
        // next draw.
        cardUpgradeState.Setup(cardEffectState.GetParamCardUpgradeData(), false);
        cardEffectParams.cardManager.AddTempCardUpgradeToNextDrawnCard(cardUpgradeState);
        yield break;
    }

    public override void GetTooltipsStatusList(CardEffectState cardEffectState, ref List<string> outStatusIdList) {
        GetTooltipsStatusList(cardEffectState.GetSourceCardEffectData(), ref outStatusIdList);
    }

    public static void GetTooltipsStatusList(CardEffectData cardEffectData, ref List<string> outStatusIdList) {
        foreach (StatusEffectStackData item in cardEffectData.GetParamCardUpgradeData().GetStatusEffectUpgrades()) {
            outStatusIdList.Add(item.statusId);
        }
    }

    /// <summary>
    /// Returns null, meaning no tip, unless the upgrade data exists and changes unit stats.
    /// </summary>
    public string GetTipTooltipKey(CardEffectState cardEffectState) {
        if (cardEffectState.GetParamCardUpgradeData() != null && cardEffectState.GetParamCardUpgradeData().HasUnitStatUpgrade()) {
            return "TipTooltip_StatChangesStick";
        }
        return null;
    }
}
