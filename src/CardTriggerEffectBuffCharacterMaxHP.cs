/*
 * Trigger effect that raises the max HP of each character spawned by the played card. It then adds
 * the same amount to the card's additional HP modifier, while preview mode does nothing.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix;

public sealed class CardTriggerEffectBuffCharacterMaxHP : ICardTriggerEffect
{
	private List<CharacterState> affectedCharacters = new();

	public IEnumerator ApplyTriggerEffect(CardTriggerState triggerEffectState, CardTriggerEventParams triggerParams)
	{
		var additionalAmount = triggerEffectState.GetParamInt();

		// The list is kept between calls, so it is cleared before the monster manager fills it
		// with this card's characters.
		affectedCharacters.Clear();
		triggerParams.monsterManager.AddCharactersSpawnedByCardToList(affectedCharacters, triggerParams.playedCard);
		foreach (CharacterState affectedCharacterState in affectedCharacters)
		{
			yield return affectedCharacterState.BuffMaxHP(additionalAmount, true);
		}
		triggerParams.playedCard.GetCardStateModifiers().IncrementAdditionalHP(additionalAmount);
	}

	public IEnumerator ApplyTriggerEffectPreviewMode(CardTriggerState triggerEffectState, CardTriggerEventParams triggerParams)
	{
		yield break;
	}
}
