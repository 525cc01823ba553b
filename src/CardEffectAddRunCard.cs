/*
 * Picks one card at random from a filtered pool and adds a single copy of it to the pile given by
 * the effect's integer parameter. The effect may run after the boss is dead but is never applied
 * in preview mode. The pool is a reused field that is cleared before each fill. Modifiers can
 * optionally be copied from the played card, or from the card that spawned the acting character.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

  public sealed class CardEffectAddRunCard : CardEffectBase
  {
    /// <summary>
    /// Reused across applications and cleared before each fill, so one play's pool never carries
    /// into the next.
    /// </summary>
    private List<CardData> toProcessCards = new List<CardData>();

    public override bool CanPlayAfterBossDead => true;

    public override bool CanApplyInPreviewMode => false;

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
  {
    // A missing state, missing params or missing card manager makes the effect a no-op.
    if (cardEffectState != null && cardEffectParams != null && !((UnityEngine.Object) cardEffectParams.cardManager == (UnityEngine.Object) null))
    {
      // The integer parameter is cast directly to a pile value.
      CardPile targetPile = (CardPile) cardEffectState.GetParamInt();
      this.toProcessCards.Clear();
      // When the filter call returns false, no card is added.
      if (cardEffectState.GetFilteredCardListFromPool(cardEffectParams.relicManager, ref this.toProcessCards))
      {
        // The index is drawn from the battle random stream.
        int index = RandomManager.Range(0, this.toProcessCards.Count, RngId.Battle);
        CardData newCardData = this.toProcessCards[index];
        CardManager.AddCardUpgradingInfo copyValues = new CardManager.AddCardUpgradingInfo();
        if (cardEffectState.GetCopyModifiersFromSource())
        {
          copyValues.copyModifiersFromCard = cardEffectParams.playedCard;
          // A spawner card on the self target overrides the played card as the source of
          // modifiers.
          if ((UnityEngine.Object) cardEffectParams.selfTarget != (UnityEngine.Object) null && cardEffectParams.selfTarget.GetSpawnerCard() != null)
            copyValues.copyModifiersFromCard = cardEffectParams.selfTarget.GetSpawnerCard();
        }
        cardEffectParams.cardManager.AddCard(newCardData, targetPile, 1, 1, false, true, copyValues);
        yield break;
      }
    }
  }
}
