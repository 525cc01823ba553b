/*
 * Puts a temporary upgrade on cards in hand. Each card must pass every filter in the upgrade, and
 * every trait of the card playing the effect must accept it. Each accepted card gets its own copy,
 * with attack and heal scaled by that card's magic power multiplier. The tooltip helpers list the
 * upgrade's status ids, and a tip key is returned only when the upgrade changes unit stats.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed class CardEffectAddTempCardUpgradeToCardsInHand : CardEffectBase, ICardEffectTipTooltip {
    public override bool CanPlayAfterBossDead => false;
    public override bool CanApplyInPreviewMode => false;

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams) {
        CardUpgradeState cardUpgradeState = new CardUpgradeState();
        // The upgrade is set up once as a template; each card that passes the checks receives its
        // own copy of it.
        cardUpgradeState.Setup(cardEffectState.GetParamCardUpgradeData(), false);

        List<CardState> hand = cardEffectParams.cardManager.GetHand(false);
        foreach (CardState item in hand) {
            bool failedFilter = false;
            // The first filter a card fails skips that card.
            foreach (CardUpgradeMaskData filter in cardUpgradeState.GetFilters()) {
                if (!filter.FilterCard(item, cardEffectParams.relicManager)) {
                    failedFilter = true;
                    break;
                }
            }
            if (failedFilter) {
                continue;
            }
            bool proceed = true;
            // Each trait can veto the upgrade for this card, and after the first veto the && skips
            // the rest of the trait calls.
            foreach (CardTraitState cardTrait in cardEffectState.GetParentCardState().GetTraitStates()) {
                proceed = (proceed == true && cardTrait.OnCardBeingUpgraded(item, cardEffectState.GetParentCardState(), cardEffectParams.cardManager, cardUpgradeState));
            }

            if (proceed) {
                // A per-card copy keeps one card's magic power scaling from leaking into the
                // template or into other cards.
                CardUpgradeState cardUpgradeStateForCard = new CardUpgradeState();
                cardUpgradeStateForCard.Setup(cardUpgradeState);
                // The scaled value is truncated by the int cast: attack 5 with a multiplier of 1.5
                // becomes 7.
                cardUpgradeStateForCard.SetAttackDamage((int)(cardUpgradeStateForCard.GetAttackDamage() * item.GetMagicPowerMultiplierFromTraits()));
                cardUpgradeStateForCard.SetAdditionalHeal((int)(cardUpgradeStateForCard.GetAdditionalHeal() * item.GetMagicPowerMultiplierFromTraits()));
                item.GetTemporaryCardStateModifiers().AddUpgrade(cardUpgradeStateForCard, null);
                item.UpdateCardBodyText();
                cardEffectParams.cardManager?.RefreshCardInHand(item, false);

                cardEffectParams.cardManager.GetCardInHand(item)?.ShowEnhanceFX();
            }

        }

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
    /// The tip key is given only for upgrades that change unit stats; otherwise it returns null and
    /// no tip is shown.
    /// </summary>
    public string GetTipTooltipKey(CardEffectState cardEffectState) {
        if (cardEffectState.GetParamCardUpgradeData() != null && cardEffectState.GetParamCardUpgradeData().HasUnitStatUpgrade()) {
            return "TipTooltip_StatChangesStick";
        }
        return null;
    }
}
