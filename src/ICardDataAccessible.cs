/*
 * Read access to a card definition: its ID, type, target mode, effects, traits, triggers, status
 * effects, cost and size, plus the character it spawns when it is a spawner card. GetSize ignores
 * temporary upgrades by default.
 */
using System.Collections.Generic;

public interface ICardDataAccessible
{
	string GetID();

	bool IsSpawnerCard();

	CharacterData GetSpawnCharacterData();

	List<CardEffectData> GetEffects();

	List<StatusEffectStackData> GetStatusEffects();

	List<CardTraitData> GetTraits();

	List<CardTriggerEffectData> GetCardTriggers();

	int GetSize(bool ignoreTempUpgrade = true);

	int GetCostWithoutTraits();

	bool IsConsumeRemainingEnergyCostType();

	CardType GetCardType();

	CardTargetMode GetCardTargetMode();
}
