/*
 * Card trigger effect applied as a coroutine, with a separate preview-mode coroutine that takes
 * the same arguments.
 */
using System.Collections;

public interface ICardTriggerEffect
{
	IEnumerator ApplyTriggerEffect(CardTriggerState triggerEffectState, CardTriggerEventParams triggerParams);

	IEnumerator ApplyTriggerEffectPreviewMode(CardTriggerState triggerEffectState, CardTriggerEventParams triggerParams);
}
