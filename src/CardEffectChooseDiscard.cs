/*
 * Lets the player pick a card from hand and discards it, crediting the discard to the card that
 * carries this effect. Setup stores that parent card because the selection callback only receives
 * the chosen card and the card manager. TestEffect blocks play when the hand holds nothing to
 * choose apart from the card being played. The effect is disabled in preview and after the boss is
 * dead.
 */
using System.Collections;

public sealed class CardEffectChooseDiscard : CardEffectBase
{
    public override bool CanPlayAfterBossDead => false;

    public override bool CanApplyInPreviewMode => false;

    private CardState sourceCardState;

    public override void Setup(CardEffectState cardEffectState)
    {
        base.Setup(cardEffectState);

        sourceCardState = cardEffectState.GetParentCardState();
    }

    public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        int numCardsInHand = cardEffectParams.cardManager.GetNumCardsInHand();
        if (numCardsInHand == 0)
        {
            return false;
        }
        else if (numCardsInHand == 1 && cardEffectParams.cardManager.GetHand() [ 0 ] == cardEffectParams.playedCard)
        {
            return false;
        }

        return true;
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        // The selection UI calls HandleChooseCard with the chosen card, and the delay is taken
        // from the card draw animation duration.
        yield return cardEffectParams.cardManager.SelectCardFromHand(new HandSelectionUI.Params
        {
            descriptionKey = "ScreenDeck_Select_CardEffectChooseDiscard",
            overrideActionKey = "ScreenDeck_Discard_Action",
            cardChosenCallback = HandleChooseCard,
            instantApplyDelay = cardEffectParams.saveManager.GetBalanceData().GetAnimationTimingData().cardDrawAnimationDuration
        });
    }

    private IEnumerator HandleChooseCard(CardState chosenCard, CardManager cardManager)
    {
        var discardParams = new CardManager.DiscardCardParams();
        discardParams.discardCard = chosenCard;
        // The discard is flagged as card-triggered with the parent card from Setup as its source,
        // and wasPlayed false marks the chosen card as discarded rather than played.
        discardParams.triggeredByCard = true;
        discardParams.triggeredCard = sourceCardState;
        discardParams.wasPlayed = false;
        yield return cardManager.DiscardCard(discardParams);
    }
}
