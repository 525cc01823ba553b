/*
 * After the start-of-turn draw, always asks the player to pick a card from hand; the callback then
 * moves that card to the top of the deck.
 */
using System.Collections;

public sealed class RelicEffectCardsFromHandToDeck : RelicEffectBase, IStartOfPlayerTurnAfterDrawBeforeOtherRelicsRelicEffect, ITurnTimingRelicEffect, IRelicEffect
{
	public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, relicData, relicEffectData);
	}

	public bool TestEffect(RelicEffectParams relicEffectParams)
	{
		return true;
	}

	public IEnumerator ApplyEffect(RelicEffectParams relicEffectParams)
	{
		yield return relicEffectParams.cardManager.SelectCardFromHand(new HandSelectionUI.Params
		{
			descriptionKey = "ScreenDeck_Select_ReturnCard",
			overrideActionKey = "ScreenDeck_Select_Action",
			cardChosenCallback = HandleChosenCard,
			instantApplyDelay = relicEffectParams.saveManager.GetBalanceData().GetAnimationTimingData().cardDrawAnimationDuration,
			allowShowHide = true,
			sourceIcon = _srcRelicData.GetIcon()
		});
	}

	private IEnumerator HandleChosenCard(CardState chosenCard, CardManager cardManager)
	{
		// Moves the chosen card at once, with no wait.
		cardManager.MoveCardFromHandToTopOfDeck(chosenCard);
		yield break;
	}
}
