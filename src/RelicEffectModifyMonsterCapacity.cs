/*
 * Changes the size of monster cards through temporary card modifiers. With modifyAll set, or with
 * no monster name on a non-champion card, each spawn-monster effect changes the size and keeps it
 * within 1 to 6; the subtype check applies only when modifyAll is not set. Otherwise the modifier
 * is added without clamping to a card whose asset name equals the configured name. The method
 * returns whether any change was made.
 */
using UnityEngine;

public sealed class RelicEffectModifyMonsterCapacity : RelicEffectBase, ICardModifierRelicEffect
{
	private string monsterName;

	private SubtypeData monsterSubtype;

	private int capacityModifier;

	private bool modifyAll;

	public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, relicData, relicEffectData);
		monsterName = relicEffectData.GetParamString();
		monsterSubtype = relicEffectData.GetParamCharacterSubtype();
		capacityModifier = relicEffectData.GetParamInt();
		modifyAll = relicEffectData.GetParamBool();
	}

	public bool ApplyCardStateModifiers(CardState cardState, SaveManager saveManager, CardManager cardManager, RelicManager relicManager)
	{
		bool result = false;
		if (modifyAll || (string.IsNullOrEmpty(monsterName) && !cardState.IsChampionCard()))
		{
			foreach (CardEffectState effectState in cardState.GetEffectStates())
			{
				if (!(effectState.GetCardEffect() is CardEffectSpawnMonster))
				{
					continue;
				}
				if (!modifyAll && !CardManager.DoesCardEffectPassSubtypeCheck(effectState, monsterSubtype, relicManager))
				{
					continue;
				}
				int size = cardState.GetSize();
				// A size-3 card with +2 becomes 5 and gets +2, while a size-5 card is clamped to 6
				// and gets only +1.
				int newSize = Mathf.Clamp(size + capacityModifier, 1, 6);
				// At a magnitude of 99 or more, the card's extra size above the spawned
				// character's base size is added back: size 4, base 2 and modifier -99 clamp to 1,
				// then to 3, so -1 is applied.
				if (Mathf.Abs(capacityModifier) >= 99)
				{
					CharacterData spawnCharacterData = cardState.GetSpawnCharacterData();
					int baseSize = ((spawnCharacterData != null) ? spawnCharacterData.GetSize() : 0);
					int additionalSize = size - baseSize;
					newSize = Mathf.Clamp(newSize + additionalSize, 1, 6);
				}
				int value = newSize - size;
				cardState.GetTemporaryCardStateModifiers().IncrementAdditionalSize(value);
				result = true;
			}
		}
		else if (monsterName == cardState.GetAssetName())
		{
			cardState.GetTemporaryCardStateModifiers().IncrementAdditionalSize(capacityModifier);
			result = true;
			// Champion cards are still changed in this branch; the only difference is the debug
			// log.
			if (cardState.IsChampionCard())
			{
				string message = $"Modifying champion size for card ID [{cardState.GetCardDataID()}]";
				LansaLix.Logging.Log.Debug(LansaLix.Logging.LogGroups.Gameplay, message);
			}
		}
		return result;
	}

	public bool GetTooltip(out string title, out string body)
	{
		title = string.Empty;
		body = string.Empty;
		return false;
	}
}
