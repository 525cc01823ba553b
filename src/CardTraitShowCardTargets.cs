/*
 * Card trait whose text, during an active battle, reports how many card targets the card's effects
 * have. GetNumTargets sums GetNumCardTargets over the card's own targeting effects. For spawner
 * cards whose character data is present, it also adds the targeting effects found in that
 * character's triggers.
 */
using System.Collections.Generic;
using System.Resources;
using TMPro;
using UnityEngine;

public sealed class CardTraitShowCardTargets : CardTraitState
{
	private int GetNumTargets(CardState cardState, CardStatistics cardStatistics)
	{
		int total = 0;
		foreach (CardEffectState effectState in cardState.GetEffectStates())
		{
			if (effectState.GetCardEffect() is ICardTargetingCardEffect targetingCardEffect)
			{
				total += targetingCardEffect.GetNumCardTargets(cardState, effectState, cardStatistics);
			}
		}

		// If this card spawns a character, also count the card targets of the
		// effects in the character's triggers.
		if (cardState.IsSpawnerCard())
		{
			CharacterData characterData = cardState.GetSpawnCharacterData();
			if (characterData != null)
			{
				List<CharacterTriggerData> triggers = characterData.GetTriggers();
				if (triggers != null)
				{
					foreach (CharacterTriggerData trigger in triggers)
					{
						List<CardEffectData> effects = trigger.GetEffects();
						if (effects != null)
						{
							foreach (CardEffectData effectData in effects)
							{
								// Trigger effects exist here only as data, so an effect object is
								// created from its state type name. A new CardEffectState is then
								// set up from the data with the other two arguments null, only to
								// ask for its target count.
								if (System.Activator.CreateInstance(System.Type.GetType(effectData.GetEffectStateName())) is ICardTargetingCardEffect effect)
								{
									var effectState = new CardEffectState();
									effectState.Setup(effectData, null, null);
									total += effect.GetNumCardTargets(cardState, effectState, cardStatistics);
								}
							}
						}
					}
				}
			}
		}

		return total;
	}

	public override string GetCurrentEffectText(CardStatistics cardStatistics, SaveManager saveManager, RelicManager relicManager)
	{
		// Outside an active battle, or when statistics are null, the trait adds no text.
		if (cardStatistics != null && cardStatistics.GetIsInActiveBattle())
		{
			return string.Format("CardTraitShowCardTargets_CardText".Localize(), GetNumTargets(GetCard(), cardStatistics));
		}
		return string.Empty;
	}
}
