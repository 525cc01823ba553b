/*
 * Trigger effect that passes the trigger's int parameter to the combat manager's next-turn energy
 * change, while preview mode does nothing.
 */
using System.Collections;

public sealed class CardTriggerEffectGainEnergyNextTurn : ICardTriggerEffect
{
	public IEnumerator ApplyTriggerEffect(CardTriggerState triggerEffectState, CardTriggerEventParams triggerParams)
	{
		triggerParams.combatManager.ModifyEnergyForNextTurn(triggerEffectState.GetParamInt());
		yield break;
	}

	public IEnumerator ApplyTriggerEffectPreviewMode(CardTriggerState triggerEffectState, CardTriggerEventParams triggerParams)
	{
		yield break;
	}
}
