/*
 * Allows an upgrade only when the card's type matches the configured target: a spell with Spell, a
 * monster with Monster. Every other pairing, including any other card type, returns false.
 */
using LansaLix;

public sealed class CardTraitAllowUpgradeOnCardType : CardTraitState
{
	public override bool OnCardBeingUpgraded(CardState cardState, CardState upgradingCardSource, CardManager cardManager, CardUpgradeState cardUpgradeState)
	{
		CardType cardType = cardState.GetCardType();
		CardStatistics.CardTypeTarget paramCardType = GetParamCardType();
		if (cardType == CardType.Spell && paramCardType == CardStatistics.CardTypeTarget.Spell)
		{
			return true;
		}
		if (cardType == CardType.Monster && paramCardType == CardStatistics.CardTypeTarget.Monster)
		{
			return true;
		}
		return false;
	}
}
