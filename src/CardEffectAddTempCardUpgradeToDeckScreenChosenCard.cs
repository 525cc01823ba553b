/*
 * Defers the upgrade until the player picks a card on the deck screen. ApplyEffect only registers
 * a callback for when the deck screen activates. That callback then registers a chosen-card
 * delegate, which builds the upgrade. It applies the upgrade only if the chosen card passes every
 * filter. The upgrade is then animated, stored as a temporary modifier, the card text rebuilt and
 * the hand view refreshed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed class CardEffectAddTempCardUpgradeToDeckScreenChosenCard : CardEffectBase, ICardEffectTipTooltip {
    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams) {
        // Nothing is upgraded here; the work happens only once the deck screen opens and a card is
        // chosen.
        cardEffectParams.screenManager.OnScreenActivated(ScreenName.Deck, delegate (IScreen screen) {
            AddCardChosenDelegate(screen as DeckScreen, cardEffectState.GetParamCardUpgradeData(), cardEffectParams.cardManager, cardEffectParams.relicManager);
        });
        yield break;
    }

    private void AddCardChosenDelegate(DeckScreen deckScreen, CardUpgradeData cardUpgradeData, CardManager cardManager, RelicManager relicManager) {
        deckScreen.AddDeckScreenCardStateChosenDelegate(delegate (CardState chosenCardState) {
            // A fresh upgrade is built on each choice, so every chosen card gets its own instance.
            CardUpgradeState upgrade = new CardUpgradeState();
            upgrade.Setup(cardUpgradeData, false);
            List<CardUpgradeMaskData> filters = upgrade.GetFilters();
            if (filters != null) {
                foreach (CardUpgradeMaskData item in filters) {
                    // A card that fails any filter is dropped silently, with no upgrade and no
                    // animation.
                    if (!item.FilterCard(chosenCardState, relicManager)) {
                        return;
                    }
                }
            }
            CardAnimator.CardUpgradeAnimationInfo animationInfo = new CardAnimator.CardUpgradeAnimationInfo(chosenCardState, upgrade);
            // The recent-upgrade animation is dispatched before the modifier is added, using the
            // same upgrade object.
            CardAnimator.DoAddRecentCardUpgrade.Dispatch(animationInfo);
            chosenCardState.GetTemporaryCardStateModifiers().AddUpgrade(upgrade, null);
            chosenCardState.UpdateCardBodyText();
            cardManager?.RefreshCardInHand(chosenCardState);

        });
    }

    public override void GetTooltipsStatusList(CardEffectState cardEffectState, ref List<string> outStatusIdList) {
        GetTooltipsStatusList(cardEffectState.GetSourceCardEffectData(), ref outStatusIdList);
    }

    public static void GetTooltipsStatusList(CardEffectData cardEffectData, ref List<string> outStatusIdList) {
        foreach (StatusEffectStackData item in cardEffectData.GetParamCardUpgradeData().GetStatusEffectUpgrades()) {
            outStatusIdList.Add(item.statusId);
        }
    }

    public string GetTipTooltipKey(CardEffectState cardEffectState) {
        if (cardEffectState.GetParamCardUpgradeData() != null && cardEffectState.GetParamCardUpgradeData().HasUnitStatUpgrade()) {
            return "TipTooltip_StatChangesStick";
        }
        return null;
    }
}
