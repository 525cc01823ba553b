/*
 * Trigger effect that applies an upgrade from the trigger's parameter to the played card and to
 * each character that card spawned. TestEffect builds a new CardUpgradeState from the upgrade data
 * and reports whether both the card and the upgrade exist. The real path upgrades the card first
 * and then the characters, while preview mode runs only the character part. Both modes go through
 * the same check, so neither does anything when it fails.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix;

public sealed class CardTriggerUpgradeEffect : ICardTriggerEffect
{
	private List<CharacterState> affectedCharacters = new();

	private bool TestEffect(CardTriggerState triggerEffectState, CardTriggerEventParams triggerParams, out CardState cardState, out CardUpgradeState cardUpgradeState)
	{
		cardState = triggerParams.playedCard;
		CardUpgradeData paramUpgrade = triggerEffectState.GetParamUpgrade();

		// This is not a UnityEngine.Object SO, therefore we need to manually instantiate it
		// to be able to extract what effect it wants to apply.
		cardUpgradeState = null;
		if (paramUpgrade != null)
		{
			cardUpgradeState = new CardUpgradeState();
			cardUpgradeState.Setup(paramUpgrade);
		}

		// The check fails when either the played card or the upgrade data is null. For example, a
		// trigger with no upgrade parameter does nothing in either mode.
		return !(cardState == null || paramUpgrade == null || cardUpgradeState == null);
	}

	public IEnumerator ApplyTriggerEffect(CardTriggerState triggerEffectState, CardTriggerEventParams triggerParams)
	{
		if (!TestEffect(triggerEffectState, triggerParams, out var cardState, out var cardUpgradeState))
		{
			yield break;
		}

		// The card is upgraded before its spawned characters, and the trigger's saveManager is
		// passed through.
		cardState.Upgrade(cardUpgradeState, triggerParams.saveManager);
		yield return BuffCharacter(cardUpgradeState, triggerParams);
	}

	public IEnumerator ApplyTriggerEffectPreviewMode(CardTriggerState triggerEffectState, CardTriggerEventParams triggerParams)
	{
		if (!TestEffect(triggerEffectState, triggerParams, out _, out var cardUpgradeState))
		{
			yield break;
		}

		yield return BuffCharacter(cardUpgradeState, triggerParams);
	}

	private IEnumerator BuffCharacter(CardUpgradeState cardUpgradeState, CardTriggerEventParams triggerParams)
	{
		// The list is shared across calls, so it is cleared to keep characters from an earlier
		// trigger out of this one.
		affectedCharacters.Clear();
		triggerParams.monsterManager.AddCharactersSpawnedByCardToList(affectedCharacters, triggerParams.playedCard);
		foreach (CharacterState affectedCharacterState in affectedCharacters)
		{
			yield return affectedCharacterState.ApplyCardUpgrade(cardUpgradeState);
		}
	}
}
