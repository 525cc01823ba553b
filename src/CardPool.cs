/*
 * Holds an ordered, designer-edited list of cards and answers queries over it: index access,
 * membership by ID, copies of the list, and random picks. Filtered choices come from the shared
 * reward-pool filtering. When a save manager is supplied, cards whose required DLC is not enabled
 * for the current run are then dropped.
 */
using System;
using System.Collections.Generic;
using Malee;
using UnityEngine;

[CreateAssetMenu(menuName = "Hades/CardPool", order = 2002, fileName = "CardPool")]

public sealed class CardPool : ScriptableObject, PoolRewardData.IRewardPool<CardData>
{
	public int GetNumCards() => cardDataList.Length;

	public CardData GetCardAtIndex(int index) => cardDataList[index];

	public List<CardData> GetFilteredChoices(PoolRewardData.RandomChoiceData randomChoiceData = null)
	{
		List<CardData> result = PoolRewardData.GetFilteredChoices(new PoolRewardData.RandomChoiceParameters<CardData>() {
			list = cardDataList,
			randomChoiceData = randomChoiceData,
			rarityTicketType = PoolRewardData.RarityTicketType.Card,
		});

		// Without choice data or a save manager the DLC filter is skipped. GetRandomChoice passes
		// no data, so its pick is not DLC-filtered.
		if (randomChoiceData != null && randomChoiceData.saveManager != null)
		{
			result.RemoveAll((CardData card) => !CheckCardForDLC(card, randomChoiceData.saveManager));
		}

		return result;
	}

	public CardData GetRandomChoice(RngId rngId)
	{
		List<CardData> filteredChoices = GetFilteredChoices();
		if (filteredChoices.Count > 0)
		{
			// Shuffles the filtered copy in place with the given RNG stream and takes the first
			// entry; an empty result yields null.
			filteredChoices.Shuffle(rngId);
			return filteredChoices[0];
		}
		return null;
	}

	public void CollectAllCards(HashSet<CardData> intoSet)
	{
		intoSet.UnionWith(cardDataList);
	}

	public List<CardData> GetAllChoices() => new List<CardData>(cardDataList);

	public bool Contains(string cardDataID)
	{
		foreach (CardData cardData in cardDataList)
		{
			if (cardData.GetID().Equals(cardDataID))
			{
				return true;
			}
		}
		return false;
	}

	private static bool CheckCardForDLC(CardData cardData, SaveManager saveManager)
	{
		return saveManager.IsDlcEnabledForCurrentRun(cardData.GetRequiredDLC());
	}

	[Serializable]
	private class CardDataList : ReorderableArray<CardData>
	{ }

	[SerializeField]
	[Reorderable(null, "Card", null)]
	private CardDataList cardDataList = new CardDataList();
}
