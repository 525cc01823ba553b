/*
 * Adds the trigger's int parameter to each effect on the played card whose runtime type equals the
 * trigger's buff type, while preview mode does nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LansaLix;

// Buffs the effects of a certain type on the played card
public sealed class CardTriggerBuffEffect : ICardTriggerEffect
{
	public IEnumerator ApplyTriggerEffect(CardTriggerState triggerEffectState, CardTriggerEventParams triggerParams)
	{
		CardState cardState = triggerParams.playedCard;
		int param = triggerEffectState.GetParamInt();
		Type buffEffectType = triggerEffectState.GetBuffEffectType();
		foreach (var effectState in cardState.GetEffectStates())
		{
			// This uses exact type equality, so subclasses of the buff type are not buffed.
			if (effectState.GetCardEffect().GetType() == buffEffectType)
			{
				effectState.IncrementIntOrIntRange(param);
			}
		}
		yield break;
	}

	public IEnumerator ApplyTriggerEffectPreviewMode(CardTriggerState triggerEffectState, CardTriggerEventParams triggerParams)
	{
		yield break;
	}
}
