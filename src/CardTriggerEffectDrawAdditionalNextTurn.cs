/*
 * Trigger effect that changes the card manager's draw count modifier by the trigger's int
 * parameter, while preview mode does nothing.
 */
using System.Collections;
using LansaLix;

public sealed class CardTriggerEffectDrawAdditionalNextTurn : ICardTriggerEffect
{
	public IEnumerator ApplyTriggerEffect(CardTriggerState triggerEffectState, CardTriggerEventParams triggerParams)
	{
		var amount = triggerEffectState.GetParamInt();

		triggerParams.cardManager.AdjustDrawCountModifier(amount);

		yield break;
	}

	public IEnumerator ApplyTriggerEffectPreviewMode(CardTriggerState triggerEffectState, CardTriggerEventParams triggerParams)
	{
		yield break;
	}
}
