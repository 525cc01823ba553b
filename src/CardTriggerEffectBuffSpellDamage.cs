/*
 * Adds the trigger's int parameter to the played card's additional damage, then refreshes its body
 * text and its display in hand so the new value shows.
 */
using System.Collections;
using LansaLix;

public sealed class CardTriggerEffectBuffSpellDamage : ICardTriggerEffect
{
	public IEnumerator ApplyTriggerEffect(CardTriggerState triggerEffectState, CardTriggerEventParams triggerParams)
	{
		var amount = triggerEffectState.GetParamInt();

		triggerParams.playedCard.GetCardStateModifiers().IncrementAdditionalDamage(amount);
		triggerParams.playedCard.UpdateCardBodyText();
		// When cardManager is null, only the card's own text is updated.
		triggerParams.cardManager?.RefreshCardInHand(triggerParams.playedCard, cleanupTweens: true);

		yield break;
	}

	public IEnumerator ApplyTriggerEffectPreviewMode(CardTriggerState triggerEffectState, CardTriggerEventParams triggerParams)
	{
		yield break;
	}

	private string GetNotificationText(int additionalAmount)
	{
		return LocalizationUtil.LocalizeWithNumber("CardUpgrade_AttackDamage", additionalAmount);
	}
}
