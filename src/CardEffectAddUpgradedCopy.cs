/*
 * Adds a copy of the played card to the pile chosen by the int parameter, as a non-permanent card.
 * It can carry an extra upgrade from the effect data. It can also copy modifiers from a source
 * card, with temporary ones optionally ignored.
 */
using System.Collections;
using UnityEngine;

public class CardEffectAddUpgradedCopy : CardEffectBase {
    public override bool CanApplyInPreviewMode => false;

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams) {
        CardData cardData = cardEffectParams.allGameData.FindCardData(cardEffectParams.playedCard.GetCardDataID());
        // The int parameter is cast directly to a pile value, so it must match one of the CardPile
        // values.
        CardPile cardPile = (CardPile)cardEffectState.GetParamInt();
        CardManager.AddCardUpgradingInfo upgradingInfo = new CardManager.AddCardUpgradingInfo();
        if (cardEffectState.GetParamCardUpgradeData() != null) {
            upgradingInfo.upgradeDatas.Add(cardEffectState.GetParamCardUpgradeData());
        }
        if (cardEffectState.GetCopyModifiersFromSource()) {
            upgradingInfo.ignoreTempUpgrades = cardEffectState.GetIgnoreTempModifiersFromSource();
            upgradingInfo.copyModifiersFromCard = cardEffectParams.playedCard;
            // When the caster is a unit spawned by a card, modifiers are copied from that spawner
            // card instead of from the played card.
            if (cardEffectParams.selfTarget != null && cardEffectParams.selfTarget.GetSpawnerCard() != null) {
                upgradingInfo.copyModifiersFromCard = cardEffectParams.selfTarget.GetSpawnerCard();
            }
        }
        cardEffectParams.cardManager.AddCard(cardData, cardPile, 1, 1, false, permanent: false, upgradingInfo);
        yield break;
    }
}
