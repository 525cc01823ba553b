/*
 * Describes one spawn wave as a reorderable list of character entries plus an optional localized
 * wave message. Each entry either names a fixed character, possibly gated behind a covenant, or
 * stands in for a boss the caller supplies. GetCharacters resolves the list against the active
 * covenants and that boss, and CollectReferencedCharacters gathers the named characters.
 */
using System.Collections.Generic;
using Malee;
using UnityEngine;

/// <summary>
/// Represents a possible group/wave of characters to spawn
/// </summary>
[System.Serializable]
public sealed class SpawnGroupData
{
	[System.Serializable]
	public sealed class CharacterDataContainer
	{
		[SerializeField]
		private CharacterData characterData;

		[SerializeField]
		private CovenantData requiredCovenant;

		[SerializeField]
		private bool useBossCharacter;

		public bool UseBossCharacter => useBossCharacter;
		public CharacterData Character => characterData;
		public CovenantData Covenant => requiredCovenant;
	}

	[System.Serializable]
	public sealed class CharacterDataContainerList : ReorderableArray<CharacterDataContainer> { }

	[SerializeField]
	private bool hasWaveMessage;

	[SerializeField][LocalizedTextKey]
	private string waveMessageKey;

	/// <summary>
	/// The characters in this group
	/// </summary>
	[SerializeField][Reorderable(null, "Character", null)]
	private CharacterDataContainerList characterDataContainerList = new CharacterDataContainerList();

	public bool HasBossCharacter()
	{
		foreach (CharacterDataContainer characterData in characterDataContainerList)
		{
			if (characterData.UseBossCharacter)
			{
				return true;
			}
		}

		return false;
	}

	public bool HasWaveMessage()
	{
		return hasWaveMessage;
	}

	public string GetWaveMessage()
	{
		return waveMessageKey.Localize();
	}

	/// <summary>
	/// A null covenantStates list counts as empty, so covenant-gated entries are dropped; boss
	/// entries add bossCharacter as given, even when it is null.
	/// </summary>
	public List<CharacterData> GetCharacters(List<CovenantState> covenantStates, CharacterData bossCharacter)
	{
		covenantStates = covenantStates ?? new List<CovenantState>();
		var result = new List<CharacterData>(characterDataContainerList.Count);
		foreach (CharacterDataContainer characterData in characterDataContainerList)
		{
			if (characterData.UseBossCharacter)
			{
				result.Add(bossCharacter);
				continue;
			}

			if (characterData.Covenant == null)
			{
				result.Add(characterData.Character);
				continue;
			}

			// Adds a covenant-gated character at most once, when some covenant state's relic data
			// id equals the required covenant's id; with no match the entry is skipped, so the
			// result can be shorter than the entry list.
			foreach (CovenantState covenantState in covenantStates)
			{
				if (covenantState.GetRelicDataID() == characterData.Covenant.GetID())
				{
					result.Add(characterData.Character);
					break;
				}
			}
		}

		return result;
	}

	/// <summary>
	/// Adds all referenced character data objects within this group to collected.
	/// </summary>
	public void CollectReferencedCharacters(ICollection<CharacterData> collected)
	{
		// Adds each entry's non-null Character whatever its boss flag or covenant, including
		// duplicates if the collection accepts them.
		foreach (CharacterDataContainer characterDataContainer in characterDataContainerList)
		{
			if (characterDataContainer.Character == null)
			{
				continue;
			}

			collected.Add(characterDataContainer.Character);
		}
	}
}
