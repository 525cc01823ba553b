/*
 * Static queries that select cards by linked class, rarity, unlock level and DLC state. They build
 * class card lists, level-up unlock rewards, the set of cards to load for a run, and the
 * characters a class can spawn. Every query ends by dropping cards whose required DLC is not
 * enabled for the current run, except GetCardsUnlockedByClassLevelUp when bypassDlcCheck is set.
 */
using System;
using System.Collections.Generic;

public static class CardPoolHelper
{
	public static List<CardData> GetCardsForClass(
		CardPool cardPool,
		ClassData classData,
		int classLevel,
		CollectableRarity paramRarity,
		SaveManager saveManager,
		RarityCondition rarityCondition = null,
		bool testRarityCondition = true)
	{
		// Reuses the level-free overload, then drops cards that unlock above classLevel: at level
		// 3, a card with unlock level 4 is removed and one with level 3 stays.
		List<CardData> cardsForClass = GetCardsForClass(cardPool, classData, paramRarity, saveManager, rarityCondition, testRarityCondition);
		cardsForClass.RemoveAll((CardData card) => card.GetUnlockLevel() > classLevel);
		return cardsForClass;
	}

	public static List<CardData> GetCardsForClass(
		CardPool cardPool,
		ClassData classData,
		CollectableRarity paramRarity,
		SaveManager saveManager,
		RarityCondition rarityCondition = null,
		bool testRarityCondition = true)
	{
		// With no condition given, rarity must match exactly, and testRarityCondition false
		// ignores rarity altogether. A null classData selects only cards with no linked class.
		rarityCondition = (rarityCondition ?? EqualRarity);
		List<CardData> list = new List<CardData>();
		for (int i = 0; i < cardPool.GetNumCards(); i++)
		{
			CardData cardAtIndex = cardPool.GetCardAtIndex(i);
			if (cardAtIndex.GetLinkedClass() == classData && (!testRarityCondition || rarityCondition(paramRarity, cardAtIndex.GetRarity())))
			{
				list.Add(cardAtIndex);
			}
		}
		list.RemoveAll((CardData card) => !CheckCardForDLC(card, saveManager));
		return list;
	}

	public static List<CardData> GetCardsUnlockedByClassLevelUp(CardUnlockParameters cardUnlockParameters)
	{
		int nextLevel = cardUnlockParameters.nextLevel;
		int level = cardUnlockParameters.prevLevel;
		List<CardData> list = new List<CardData>();
		// Only a level increase can unlock anything, so equal or lower levels return an empty
		// list.
		if (nextLevel <= level)
		{
			return list;
		}
		foreach (CardData cardData in cardUnlockParameters.allCards)
		{
			// A card unlocks when its level lies in (prevLevel, nextLevel]: going from 2 to 4
			// picks unlock levels 3 and 4 but not 2. Null and archived cards are skipped.
			if (!(cardData == null) && !(cardData.GetLinkedClass() != cardUnlockParameters.classData) && !cardData.IsArchived && level < cardData.GetUnlockLevel() && nextLevel >= cardData.GetUnlockLevel())
			{
				list.Add(cardData);
			}
		}
		if (!cardUnlockParameters.bypassDlcCheck)
		{
			list.RemoveAll((CardData card) => !CheckCardForDLC(card, cardUnlockParameters.saveManager));
		}
		return list;
	}

	public static List<CardData> GetCardsToLoadForClass(CardPool cardPool, ClassData mainClass, ClassData subClass, SaveManager saveManager)
	{
		// Order is main-class champion and starter cards, then subclass starter cards, then pool
		// cards that are class-free or linked to either class. Nothing is deduplicated, so a card
		// present in both sources appears twice.
		List<CardData> list = new List<CardData>(40);
		if (mainClass != null)
		{
			list.AddRange(mainClass.GetAllChampionCards());
			list.AddRange(mainClass.GetAllStarterCards());
		}
		if (subClass != null)
		{
			list.AddRange(subClass.GetAllStarterCards());
		}
		for (int i = 0; i < cardPool.GetNumCards(); i++)
		{
			CardData cardAtIndex = cardPool.GetCardAtIndex(i);
			ClassData linkedClass = cardAtIndex.GetLinkedClass();
			if (linkedClass == null || linkedClass == mainClass || linkedClass == subClass)
			{
				list.Add(cardAtIndex);
			}
		}
		list.RemoveAll((CardData card) => !CheckCardForDLC(card, saveManager));
		return list;
	}

	public static List<CharacterData> GetAllCharactersForClass(
		List<CardData> allCards,
		ClassData classData,
		SaveManager saveManager,
		bool excludeChampion = false,
		bool excludeCardWithoutPrefabs = false,
		Func<CardData, bool> validator = null)
	{
		var allCharacterDataForClass = new List<CharacterData>();
		foreach (CardData cardData in allCards)
		{
			if (cardData.GetLinkedClass() == classData &&
				cardData.GetCardType() == CardType.Monster &&
				!cardData.IsArchived)
			{
				// Checks run in order: custom validator, missing spawn character, champion,
				// missing prefab variant, then DLC. The first failing check skips the card.
				if (validator != null && !validator(cardData))
				{
					continue;
				}
				CharacterData spawnCharacterData = cardData.GetSpawnCharacterData();
				if (spawnCharacterData == null)
				{
					continue;
				}
				if (excludeChampion && spawnCharacterData.IsChampion())
				{
					continue;
				}
				if (excludeCardWithoutPrefabs && !spawnCharacterData.HasCharacterPrefabVariant())
				{
					continue;
				}
				if (!CheckCardForDLC(cardData, saveManager))
				{
					continue;
				}
				allCharacterDataForClass.Add(spawnCharacterData);
			}
		}
		return allCharacterDataForClass;
	}

	private static bool CheckCardForDLC(CardData cardData, SaveManager saveManager)
	{
		return saveManager.IsDlcEnabledForCurrentRun(cardData.GetRequiredDLC());
	}

	/// <summary>
	/// Default rarity test, used when callers pass no condition.
	/// </summary>
	private static RarityCondition EqualRarity = (paramRarity, cardRarity) => paramRarity == cardRarity;

	public sealed class CardUnlockParameters
	{
		public SaveManager saveManager;
		public List<CardData> allCards;
		public ClassData classData;
		public int prevLevel;
		public int nextLevel;
		public bool bypassDlcCheck;
	}

	public delegate bool RarityCondition(CollectableRarity paramRarity, CollectableRarity cardRarity);
}
