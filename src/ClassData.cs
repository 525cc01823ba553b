/*
 * Holds the design data for one playable class: localization keys, icons, colours, champions,
 * starter relics and upgrades, the unlock rule and the required DLC. Champion lookups index into
 * the champions list, and index-based getters return null through ?. when no champion data comes
 * back. A class starts unlocked when its unlock condition is None. Otherwise the unlock progress
 * text joins a localized condition label from UNLOCK_KEYS with the tracked and required counts
 * from SaveManager. That text is replaced by a locked message when the required DLC is not
 * available.
 */
using System;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

public sealed class ClassData : GameData
{
	[Serializable]
	private class IconSet
	{
		/// <summary>
		/// The icon getters return null for every size when no IconSet is assigned.
		/// </summary>
		public Sprite small;

		public Sprite medium;

		public Sprite large;

		public Sprite silhouette;
	}

	[Serializable]
	public class StartingCardOptions
	{
		public List<CardData> cards = new List<CardData>();

		public CardData GetCard()
		{
			// Draws from the SetupRun random stream, and expects the list to hold at least one
			// card.
			return cards[RandomManager.Range(0, cards.Count, RngId.SetupRun)];
		}
	}

	[SerializeField]
	[LocalizedTextKey(false)]
	private string titleLoc;

	[SerializeField]
	[LocalizedTextKey(false)]
	private string descriptionLoc;

	[SerializeField]
	[LocalizedTextKey(false)]
	private string subclassDescriptionLoc;

	/// <summary>
	/// Indexed by the current level in GetLocalizedClassUnlockPreview and returned as stored,
	/// without Localize.
	/// </summary>
	[SerializeField]
	[LocalizedTextKey(false)]
	private List<string> classUnlockPreviewTexts = new List<string>();

	[SerializeField]
	private IconSet icons;

	[SerializeField]
	private ClassCardStyle cardStyle;

	[SerializeField]
	private Color uiColor;

	[SerializeField]
	private Color uiColorDark;

	[SerializeField]
	private List<ChampionData> champions;

	[SerializeField]
	private string clanSelectSfxCue;

	[SerializeField]
	private bool corruptionEnabled;

	[SerializeField]
	[Tooltip("This upgrade will be applied to all starter cards at the start of the run")]
	private CardUpgradeData starterCardUpgrade;

	[SerializeField]
	[Tooltip("A random enhancer from this pool is applied to 1 random card in each draft.")]
	private EnhancerPool randomDraftEnhancerPool;

	[SerializeField]
	private List<RelicData> starterRelics;

	/// <summary>
	/// None means the class starts unlocked, and any other value picks the counter that SaveManager
	/// tracks toward unlocking.
	/// </summary>
	[SerializeField]
	private MetagameSaveData.TrackedValue classUnlockCondition;

	/// <summary>
	/// The target count that is shown beside the tracked value in the progress text.
	/// </summary>
	[SerializeField]
	private int classUnlockParam;

	[SerializeField]
	private DLC requiredDlc;

	public const string CLANLESS_ID = null;

	/// <summary>
	/// Covers four tracked values; any other condition, None included, makes
	/// GetClassUnlockConditionKey log an error and return null.
	/// </summary>
	private static readonly Dictionary<MetagameSaveData.TrackedValue, string> UNLOCK_KEYS = new Dictionary<MetagameSaveData.TrackedValue, string>
	{
		{
			MetagameSaveData.TrackedValue.KillEnemies,
			"TrackedValue_UnlockKey_KillEnemies"
		},
		{
			MetagameSaveData.TrackedValue.PlaySpells,
			"TrackedValue_UnlockKey_PlaySpells"
		},
		{
			MetagameSaveData.TrackedValue.PlayUnits,
			"TrackedValue_UnlockKey_PlayUnits"
		},
		{
			MetagameSaveData.TrackedValue.CovenantLevel,
			"TrackedValue_UnlockKey_CovenantLevel"
		}
	};

	public string GetStoryID()
	{
		// The story ID is the asset's object name, so renaming the asset changes the ID.
		return base.name;
	}

	public string GetTitleKey()
	{
		// A key with no translation yields an empty string, and GetTitle then returns empty
		// instead of localizing.
		if (!titleLoc.HasTranslation())
		{
			return string.Empty;
		}
		return titleLoc;
	}

	public string GetTitle()
	{
		string titleKey = GetTitleKey();
		if (!string.IsNullOrEmpty(titleKey))
		{
			return titleKey.Localize();
		}
		return string.Empty;
	}

	public string GetDescriptionKey()
	{
		if (!descriptionLoc.HasTranslation())
		{
			return string.Empty;
		}
		return descriptionLoc;
	}

	public string GetDescription()
	{
		// Unlike the title, this localizes the key without a translation check, and gives null
		// when the key is null.
		return descriptionLoc?.Localize();
	}

	public string GetSubclassDescriptionKey()
	{
		if (!subclassDescriptionLoc.HasTranslation())
		{
			return string.Empty;
		}
		return subclassDescriptionLoc;
	}

	public string GetSubclassDescription()
	{
		return subclassDescriptionLoc?.Localize();
	}

	public Sprite GetIcon()
	{
		return icons?.small;
	}

	public Sprite GetIconMedium()
	{
		return icons?.medium;
	}

	public Sprite GetIconLarge()
	{
		return icons?.large;
	}

	public Sprite GetIconSilhouette()
	{
		return icons?.silhouette;
	}

	public Sprite GetChampionIcon(int championIndex)
	{
		return GetChampionData(championIndex)?.championIcon;
	}

	public ClassCardStyle GetCardStyle()
	{
		return cardStyle;
	}

	public Color GetUIColor()
	{
		return uiColor;
	}

	public Color GetUIColorDark()
	{
		return uiColorDark;
	}

	public bool GetStartsUnlocked()
	{
		return classUnlockCondition == MetagameSaveData.TrackedValue.None;
	}

	public MetagameSaveData.TrackedValue GetClassUnlockCondition()
	{
		return classUnlockCondition;
	}

	public int GetClassUnlockParam()
	{
		return classUnlockParam;
	}

	public DLC GetRequiredDlc()
	{
		return requiredDlc;
	}

	/// <summary>
	/// One entry per champion in list order, so position i matches GetChampionCard(i).
	/// </summary>
	public List<CardData> GetAllChampionCards()
	{
		List<CardData> list = new List<CardData>();
		foreach (ChampionData champion in champions)
		{
			list.Add(champion.championCardData);
		}
		return list;
	}

	public CardData GetChampionCard(int index)
	{
		return GetChampionData(index)?.championCardData;
	}

	public List<CardData> GetAllStarterCards()
	{
		List<CardData> list = new List<CardData>();
		foreach (ChampionData champion in champions)
		{
			list.Add(champion.starterCardData);
		}
		return list;
	}

	public CardUpgradeTreeData FindUpgradeTreeForChampion(CharacterData champion)
	{
		foreach (ChampionData champion2 in champions)
		{
			// Matches on the character that each champion card spawns; the first match wins, and
			// null comes back when no champion matches.
			if (champion2.championCardData?.GetSpawnCharacterData() == champion)
			{
				return champion2.upgradeTree;
			}
		}
		return null;
	}

	public ChampionData GetChampionData(int index = 0)
	{
		return champions.GetValueOrDefault(index);
	}

	public string GetClanSelectSfxCue()
	{
		return clanSelectSfxCue;
	}

	public bool GetCorruptionEnabled()
	{
		return corruptionEnabled;
	}

	public CardUpgradeData GetStarterCardUpgrade()
	{
		return starterCardUpgrade;
	}

	public EnhancerPool GetRandomDraftEnhancerPool()
	{
		return randomDraftEnhancerPool;
	}

	public List<RelicData> GetStarterRelics()
	{
		return starterRelics;
	}

	/// <summary>
	/// Any level outside 0 to Count-1 gives null; for example, with three texts, level 3 returns
	/// null.
	/// </summary>
	public string GetLocalizedClassUnlockPreview(int currentLevel)
	{
		if (currentLevel >= 0 && currentLevel < classUnlockPreviewTexts.Count)
		{
			return classUnlockPreviewTexts[currentLevel];
		}
		return null;
	}

	public string GetClassUnlockConditionKey()
	{
		MetagameSaveData.TrackedValue classUnlockCondition = GetClassUnlockCondition();
		if (!UNLOCK_KEYS.TryGetValue(classUnlockCondition, out var value))
		{
			Log.Error(LogGroups.Compendium, $"No unlock key could be found for {classUnlockCondition}");
			return null;
		}
		return value;
	}

	public string GetClassUnlockProgressString(SaveManager saveManager)
	{
		MetagameSaveData.TrackedValue classUnlockCondition = GetClassUnlockCondition();
		int classUnlockParam = GetClassUnlockParam();
		int trackedValue = saveManager.GetTrackedValue(classUnlockCondition);
		// The localized "TextFormat_Divide" pattern receives the formatted tracked count first and
		// the target second, for example 40 and 100.
		return string.Format("TextFormat_Divide".Localize(), trackedValue.FormatNumber(), classUnlockParam.FormatNumber());
	}

	public string GetFullClassUnlockProgressString(SaveManager saveManager)
	{
		// The DLC check comes first; for a missing DLC the key is "Locked_Requires_DLC_" plus the
		// enum name, and no progress is shown.
		if (!saveManager.IsDlcAvailableWhenStartingRun(requiredDlc))
		{
			return $"Locked_Requires_DLC_{requiredDlc}".Localize();
		}
		// If the condition key is null, the ?. makes the prefix null, which concatenation treats
		// as empty, so only the counts remain.
		string text = GetClassUnlockConditionKey()?.Localize() + GetClassUnlockProgressString(saveManager);
		return text;
	}

	public CardUpgradeTreeData GetUpgradeTree(int index)
	{
		return GetChampionData(index)?.upgradeTree;
	}
}
