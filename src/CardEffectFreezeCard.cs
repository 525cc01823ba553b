/*
 * Lets the player pick one card from hand and adds a temporary freeze trait to it. ApplyEffect
 * returns at once when the hand is empty or CardFilterFunc excludes every card. Otherwise it opens
 * hand selection using that filter, with HandleCardChosen as the callback. The callback adds the
 * trait and then waits for the freeze VFX duration.
 */
using LansaLix;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed  class CardEffectFreezeCard : CardEffectBase, ICardEffectStatuslessTooltip
{
    private List<CardData> cardDatas = new List<CardData>();
    /// <summary>
    /// The effect is refused after the boss is dead and is skipped in preview mode.
    /// </summary>
    public override bool CanPlayAfterBossDead => false;
    public override bool CanApplyInPreviewMode => false;

    public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        return true;
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        if (cardEffectParams.cardManager.GetHand().Count <= 0 || CanFreezeHand(cardEffectParams) == false)
            yield break;

        yield return cardEffectParams.cardManager.SelectCardFromHand(new HandSelectionUI.Params
        {
            descriptionKey = "ScreenDeck_Select_CardEffectFreezeCard",
            cardChosenCallback = HandleCardChosen,
            filterCallback = (CardState checkCard) => CardFilterFunc(checkCard, cardEffectParams.playedCard),
            selectionErrorType = CardSelectionBehaviour.SelectionError.CardFreeze,
            instantApplyDelay = cardEffectParams.saveManager.GetBalanceData().GetAnimationTimingData().cardDrawAnimationDuration
        });
    }

    private IEnumerator HandleCardChosen(CardState chosenCard, CardManager cardManager)
    {
        CardTraitData freezeTraitData = new CardTraitData();
        freezeTraitData.Setup("CardTraitFreeze");
        cardManager.AddTemporaryTraitToCard(chosenCard, freezeTraitData, true);
        yield return new WaitForSeconds(cardManager.GetHandCardVfxDuration(HandUI.HandVFX.Freeze));
    }

    /// <summary>
    /// Returns true for cards that must not be chosen: the played card itself and any card that
    /// already has CardTraitFreeze.
    /// </summary>
    private bool CardFilterFunc(CardState checkCard, CardState playedCard)
    {
        bool hasFreezeTrait = checkCard.HasTrait(typeof(CardTraitFreeze));
        // A frozen card can't be frozen again!
        return checkCard == playedCard || hasFreezeTrait;
    }

    public string GetTooltipBaseKey(CardEffectState cardEffectState)
    {
        return "CardEffectFreezeCard";
    }

    /// <summary>
    /// True as soon as one hand card passes the filter, meaning at least one card other than the
    /// played one is not frozen yet.
    /// </summary>
    private bool CanFreezeHand(CardEffectParams cardEffectParams)
    {
        foreach (CardState card in cardEffectParams.cardManager.GetHand())
        {
            if (CardFilterFunc(card, cardEffectParams.playedCard) == false)
                return true;
        }
        return false;
    }
}
