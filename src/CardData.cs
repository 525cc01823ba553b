/*
 * Authored definition of a card: its cost, type, targeting flags, traits, effects, triggers,
 * starting upgrades, rarity, unlock level and links for discovery and mastery, with art loaded
 * through an Addressables reference. Monster cards take their name, size and status effects from
 * the character created by their spawn-monster effect, found through GetSpawnCharacterData. Art
 * goes from GetSprite to GetCardArtPrefabVariant to GetSpriteFromCardPrefab, with a fallback
 * prefab and a sprite cache. The Collect methods walk effects, traits and, for champion monsters,
 * the upgrade tree so callers can gather every card and character this card reaches.
 */
using System;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Loading;
using LansaLix.Logging;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Serialization;
using UnityEngine.UI;

public sealed class CardData : GameData, IAssetKey, ISpriteQueryable, IAddressableAssetOwner, IHasRarity, IUnlockableData, ILocalizationEffectPower, ICardDataAccessible
{
	public enum CostType
	{
		Default,
		ConsumeRemainingEnergy,
		NonPlayable
	}

	[SerializeField]
	[LocalizedTextKey]
	private string nameKey;

	/// <summary>
	/// Range only limits the inspector control; code can still store any int.
	/// </summary>
	[SerializeField]
	[Range(0f, 99f)]
	private int cost;

	[SerializeField]
	private CostType costType;

	[SerializeField]
	[FormerlySerializedAs("scalingTraitsAndEffectsOverrideKey")]
	[LocalizedTextKey]
	private string overrideDescriptionKey;

	[SerializeField]
	private CardType cardType;

	[SerializeField]
	private bool targetsRoom = true;

	[SerializeField]
	private bool targetless;

	[SerializeField]
	private AssetReferenceGameObject cardArtPrefabVariantRef;

	[SerializeField]
	private CollectableRarity rarity;

	[SerializeField]
	private DLC requiredDLC;

	[SerializeField]
	private List<CardTraitData> traits = new List<CardTraitData>();

	[SerializeField]
	private List<CardEffectData> effects = new List<CardEffectData>();

	[SerializeField]
	private List<CharacterTriggerData> effectTriggers = new List<CharacterTriggerData>();

	[SerializeField]
	private List<CardTriggerEffectData> triggers = new List<CardTriggerEffectData>();

	[SerializeField]
	private List<CardUpgradeData> startingUpgrades = new List<CardUpgradeData>();

	[SerializeField]
	private ClassData linkedClass;

	[SerializeField]
	[Tooltip("They must have reached at least this level to find this card. 0 or 1 will always be unlocked, 2 will unlock at level 2, etc.")]
	private int unlockLevel;

	[SerializeField]
	[Tooltip("Mastery will be referenced from the linked card instead of this card.")]
	private CardData linkedMasteryCard;

	[SerializeField]
	[Tooltip("Won't be counted towards the total mastery percent because it's only ever added as a battle card.")]
	private bool ignoreWhenCountingMastery;

	[SerializeField]
	[Tooltip("Cards in this list will also be discovered when this card is discovered.")]
	private List<CardData> sharedDiscoveryCards = new List<CardData>();

	[SerializeField]
	[Tooltip("Cards in this list will also be counted for Mastery when this card is Mastered.")]
	private List<CardData> sharedMasteryCards = new List<CardData>();

	[SerializeField]
	[LocalizedTextKey]
	private List<string> cardLoreTooltipKeys;

	[SerializeField]
	private CardInitialKeyboardTarget initialKeyboardTarget = CardInitialKeyboardTarget.FrontFriendly;

	[Tooltip("The default card prefab to use if one isn't found.  (Which should never happen in the shpped game)")]
	[SerializeField]
	private FallbackData fallbackData;

	/// <summary>
	/// Holds the sprite only after the real art prefab resolved; fallback sprites are never stored
	/// here.
	/// </summary>
	private Sprite spriteCache;

	public string GetNameKey()
	{
		// Monster cards use the spawned character's name key; other cards, and monster cards
		// without a spawn effect, use nameKey.
		CharacterData spawnCharacterData = GetSpawnCharacterData();
		if (!(spawnCharacterData != null))
		{
			return nameKey;
		}
		return spawnCharacterData.GetNameKey();
	}

	public string GetName()
	{
		return GetNameKey().Localize();
	}

	public string GetNameEnglish()
	{
		return GetNameKey().LocalizeEnglish();
	}

	public string GetDebugName()
	{
		return GetAssetKey();
	}

	public string GetAssetKey()
	{
		// The asset's own name is the key, so renaming the asset changes the key.
		return base.name;
	}

	public int GetCost()
	{
		return cost;
	}

	public int GetCostWithoutTraits()
	{
		// Returns the plain cost, since traits are not applied at the data level.
		return GetCost();
	}

	public CostType GetCostType()
	{
		return costType;
	}

	public bool IsConsumeRemainingEnergyCostType()
	{
		return costType == CostType.ConsumeRemainingEnergy;
	}

	public string GetOverrideDescriptionKey()
	{
		return overrideDescriptionKey;
	}

	public bool GetTargetsRoom()
	{
		return targetsRoom;
	}

	public bool GetTargetless()
	{
		return targetless;
	}

	public void ClearSpriteCache()
	{
		spriteCache = null;
	}

	public Sprite GetSprite()
	{
		if (spriteCache == null)
		{
			// Only the real art is cached, so a later call can pick it up once the Addressable has
			// loaded.
			if (GetCardArtPrefabVariant(out var cardPrefab))
			{
				spriteCache = GetSpriteFromCardPrefab(cardPrefab);
			}
			else
			{
				// cardPrefab is the fallback default prefab or null here, and a null prefab gives
				// a null sprite.
				return GetSpriteFromCardPrefab(cardPrefab);
			}
		}
		return spriteCache;
	}

	public static Sprite GetSpriteFromCardPrefab(GameObject cardPrefab)
	{
		GameObject gameObject = cardPrefab.OrNull();
		// Casting to object makes this a plain reference check on the value OrNull returned.
		if ((object)gameObject == null)
		{
			return null;
		}
		// The first Image found on the prefab or its children gives the sprite; with no Image the
		// result is null.
		return gameObject.GetComponentInChildren<Image>().OrNull()?.sprite;
	}

	public bool HasCardArtPrefabVariant()
	{
		// AssetReference.Asset stays null until the asset is loaded, so an unloaded variant reads
		// as absent.
		return cardArtPrefabVariantRef.Asset != null;
	}

	public bool GetCardArtPrefabVariant(out GameObject cardPrefab)
	{
		// Null when the asset is not loaded or is not a GameObject.
		cardPrefab = cardArtPrefabVariantRef.Asset as GameObject;
		if (cardPrefab == null)
		{
			if (fallbackData != null)
			{
				cardPrefab = fallbackData.GetDefaultCardPrefab();
			}
			if (fallbackData == null)
			{
				string msg = "FallbackData missing for: [" + base.name + "]";
				LansaLix.Logging.Log.Error(LogGroups.AssetLoading, msg);
			}
			else if (fallbackData.GetDefaultCardPrefab() == null)
			{
				string msg2 = "DefaultCardPrefab missing for: [" + base.name + "]";
				LansaLix.Logging.Log.Error(LogGroups.AssetLoading, msg2);
			}
			// Returns false even when a fallback was substituted, so callers learn the real art is
			// missing while still getting something to show.
			return false;
		}
		return true;
	}

	public List<CardTraitData> GetTraits()
	{
		return traits;
	}

	public List<CardEffectData> GetEffects()
	{
		return effects;
	}

	public int GetNumEffects()
	{
		return effects.Count;
	}

	public ICardEffectDataOrState GetEffectDataOrState(int effectIdx)
	{
		return effects[effectIdx];
	}

	public int GetNumTraits()
	{
		return traits.Count;
	}

	public ICardTraitDataOrState GetCardTraitDataOrState(int traitIdx)
	{
		return traits[traitIdx];
	}

	public CollectableRarity GetRarity()
	{
		return rarity;
	}

	public DLC GetRequiredDLC()
	{
		return requiredDLC;
	}

	public List<CharacterTriggerData> GetEffectTriggers()
	{
		return effectTriggers;
	}

	public List<CardTriggerEffectData> GetCardTriggers()
	{
		return triggers;
	}

	public List<CardUpgradeData> GetUpgradeData()
	{
		return startingUpgrades;
	}

	public CardType GetCardType()
	{
		return cardType;
	}

	public CardTargetMode GetCardTargetMode()
	{
		// Only the first effect decides the target mode; a card with no effects gives Other.
		CardTargetMode result = CardTargetMode.Other;
		List<CardEffectData> list = GetEffects();
		if (list != null && list.Count > 0)
		{
			result = list[0].GetTargetMode().GetCardTargetMode();
		}
		return result;
	}

	public CardInitialKeyboardTarget GetInitialKeyboardTarget()
	{
		return initialKeyboardTarget;
	}

	public Texture2D GetQueryableSprite()
	{
		return null;
	}

	public ClassData GetLinkedClass()
	{
		return linkedClass;
	}

	public string GetLinkedClassID()
	{
		return linkedClass?.GetID();
	}

	public int GetUnlockLevel()
	{
		return unlockLevel;
	}

	public string GetMasteryCardDataID()
	{
		// A linked mastery card's ID stands in for this card's, so both count as one card for
		// mastery.
		if (linkedMasteryCard != null)
		{
			return linkedMasteryCard.GetID();
		}
		return GetID();
	}

	public List<CardData> GetSharedDiscoveryCards()
	{
		return sharedDiscoveryCards;
	}

	public List<CardData> GetSharedMasteryCards()
	{
		return sharedMasteryCards;
	}

	public bool ShouldAppearInLogbook()
	{
		// Archived cards and cards whose mastery points to another card stay out of the logbook.
		if (!base.IsArchived)
		{
			return linkedMasteryCard == null;
		}
		return false;
	}

	public bool ShouldCountTowardsMastery()
	{
		// Among logbook cards, only monster and spell cards count, and only when not flagged to be
		// ignored.
		if (ShouldAppearInLogbook() && !ignoreWhenCountingMastery)
		{
			if (cardType != CardType.Monster)
			{
				return cardType == CardType.Spell;
			}
			return true;
		}
		return false;
	}

	public List<string> GetCardLoreTooltipKeys()
	{
		return cardLoreTooltipKeys;
	}

	public CharacterData GetSpawnCharacterData()
	{
		if (GetCardType() == CardType.Monster)
		{
			foreach (CardEffectData effect in GetEffects())
			{
				// Matched by state name; the first such effect wins, and non-monster cards or
				// cards without one get null.
				if (effect.GetEffectStateName() == "CardEffectSpawnMonster")
				{
					return effect.GetParamCharacterData();
				}
			}
		}
		return null;
	}

	public CardData GetLeveledUpCard()
	{
		for (int i = 0; i < traits.Count; i++)
		{
			// The first trait whose state is CardTraitLevelMonsterState names the leveled-up card.
			if (traits[i].GetTraitStateName().Equals(typeof(CardTraitLevelMonsterState).Name))
			{
				return traits[i].GetCardDataParam();
			}
		}
		return null;
	}

	/// <summary>
	/// Adds without checking for duplicates; pass a set to get each card once.
	/// </summary>
	public void CollectReferencedCards(ICollection<CardData> collected, BalanceData balanceData)
	{
		foreach (CardEffectData effect in effects)
		{
			effect.CollectReferencedCards(collected);
		}
		foreach (CardTraitData trait in traits)
		{
			trait.CollectReferencedCards(collected);
		}
		if (linkedMasteryCard != null)
		{
			collected.Add(linkedMasteryCard);
		}
		// For a champion monster, cards reached through the trigger upgrades of its upgrade tree
		// are collected too; a null tree adds nothing.
		CharacterData spawnCharacterData = GetSpawnCharacterData();
		if (spawnCharacterData != null && spawnCharacterData.IsChampion())
		{
			CardUpgradeTreeData upgradeTree = ChampionUpgradeRewardData.GetUpgradeTree(spawnCharacterData, balanceData);
			if (upgradeTree != null)
			{
				foreach (CardUpgradeTreeData.UpgradeTree upgradeTree2 in upgradeTree.GetUpgradeTrees())
				{
					foreach (CardUpgradeData cardUpgrade in upgradeTree2.GetCardUpgrades())
					{
						foreach (CharacterTriggerData triggerUpgrade in cardUpgrade.GetTriggerUpgrades())
						{
							foreach (CardEffectData effect2 in triggerUpgrade.GetEffects())
							{
								effect2.CollectReferencedCards(collected);
							}
						}
					}
				}
			}
		}
	}

	public void CollectReferencedCharacters(ICollection<CharacterData> collected, BalanceData balanceData)
	{
		foreach (CardEffectData effect in effects)
		{
			effect.CollectReferencedCharacters(collected);
		}
		// Unlike CollectReferencedCards, traits and linkedMasteryCard are not walked here.
		CharacterData spawnCharacterData = GetSpawnCharacterData();
		if (spawnCharacterData != null && spawnCharacterData.IsChampion())
		{
			CardUpgradeTreeData upgradeTree = ChampionUpgradeRewardData.GetUpgradeTree(spawnCharacterData, balanceData);
			if (upgradeTree != null)
			{
				foreach (CardUpgradeTreeData.UpgradeTree upgradeTree2 in upgradeTree.GetUpgradeTrees())
				{
					foreach (CardUpgradeData cardUpgrade in upgradeTree2.GetCardUpgrades())
					{
						foreach (CharacterTriggerData triggerUpgrade in cardUpgrade.GetTriggerUpgrades())
						{
							foreach (CardEffectData effect2 in triggerUpgrade.GetEffects())
							{
								effect2.CollectReferencedCharacters(collected);
							}
						}
					}
				}
			}
		}
	}

	public void GetAddressableAssets(List<AssetReference> addressableAssets)
	{
		// A null list is ignored; otherwise the reference is added even when it points at no
		// asset.
		addressableAssets?.Add(cardArtPrefabVariantRef);
	}

	public string GetLocalizationParameterValue(string param, RelicManager relicManager, SaveManager saveManager, CharacterState characterContext)
	{
		return CardState.GetCardTextReplacementValue(this, relicManager, saveManager, characterContext, param);
	}

	public int? GetLocalizationParameterPluralAmount(string param, RelicManager relicManager, SaveManager saveManager, CharacterState characterContext)
	{
		bool isVariableValue;
		// Whether the value is variable is dropped; only the integer is returned.
		return CardTextReplacements.GetCardTextReplacementIntegerValue(this, relicManager, saveManager, characterContext, param, out isVariableValue);
	}

	public int GetCardPlayedCostStatModifier()
	{
		return 0;
	}

	public bool IsSpawnerCard()
	{
		return cardType == CardType.Monster;
	}

	public int GetSize(bool ignoreTempUpgrade = true)
	{
		if (!IsSpawnerCard())
		{
			return 0;
		}
		// Relies on a monster card having a spawn-monster effect, because GetSpawnCharacterData
		// returns null otherwise.
		return GetSpawnCharacterData().GetSize();
	}

	public List<StatusEffectStackData> GetStatusEffects()
	{
		if (!IsSpawnerCard())
		{
			return null;
		}
		// A new list, so callers can change it without changing the character's starting list,
		// though the entries are shared.
		return new List<StatusEffectStackData>(GetSpawnCharacterData().GetStartingStatusEffects());
	}
}
