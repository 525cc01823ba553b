/*
 * When a played card is discarded, adds fresh copies of it to the hand, as many as the integer
 * parameter. Each copy carries the discarded card's modifiers, plus the trait's upgrade as a
 * temporary upgrade when one is set. A discard without a play does nothing.
 */
using System.Collections;
using LansaLix;

public sealed class CardTraitCopyOnPlay : CardTraitState
{
	public override IEnumerator OnCardDiscarded(CardManager.DiscardCardParams discardCardParams, CardManager cardManager, RelicManager relicManager, CombatManager combatManager, RoomManager roomManager, SaveManager saveManager)
	{
		if (discardCardParams.wasPlayed)
		{
			int paramInt = GetParamInt();
			for (int i = 0; i < paramInt; i++)
			{
				// Each copy is built from the card's data ID, looked up again on every pass; a
				// parameter of 0 or less adds no copies.
				CardData cardData = saveManager.GetAllGameData().FindCardData(discardCardParams.discardCard.GetCardDataID());
				CardManager.AddCardUpgradingInfo param = new CardManager.AddCardUpgradingInfo();
				if (GetCardTraitData().GetCardUpgradeDataParam() != null)
				{
					param.upgradeDatas.Add(GetCardTraitData().GetCardUpgradeDataParam());
				}
				param.tempCardUpgrade = true;
				param.upgradingCardSource = discardCardParams.discardCard;
				param.ignoreTempUpgrades = false;
				param.copyModifiersFromCard = discardCardParams.discardCard;
				cardManager.AddCard(cardData, CardPile.HandPile, 1, 1, fromRelic: false, permanent: false, param);
			}
		}
		yield break;
	}

	public override string GetCardText()
	{
		return "<b>" + $"{"CardTraitCopyOnPlay_CardText".Localize()}" + "</b>";
	}
}
