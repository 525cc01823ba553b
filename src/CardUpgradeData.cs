/*
 * Holds the settings for one card upgrade as a Unity asset: localization keys, an icon, display
 * flags, flat stat bonuses, cost reductions, and lists of statuses, traits, triggers, room
 * modifiers and upgrades to remove. Apart from the rarity setter, the methods only read fields
 * back. Its filter masks decide which cards the upgrade may go on, and
 * CardUpgradeMaskData.MergeFilters can combine them into one mask.
 */
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// A data-driven card upgrade, which adds stat bonus, statuses, cost reduction or traits
/// </summary>
[CreateAssetMenu(fileName = "CardUpgradeData", menuName = "Hades/CardUpgrade", order = 2004)]
public sealed class CardUpgradeData : GameData
{

    /// <summary>
    /// The three key fields store localization keys, not display text, so each value must exist as
    /// a key in the localized text tables.
    /// </summary>
    [SerializeField]
    [LocalizedTextKey]
    private string upgradeTitleKey;
    [SerializeField]
    [LocalizedTextKey]
    private string upgradeDescriptionKey;
    [SerializeField]
    [LocalizedTextKey]
    private string upgradeNotificationKey;

    [SerializeField]
    private Sprite upgradeIcon;

    [SerializeField]
    private bool hideUpgradeIconOnCard;

    [SerializeField]
    [Tooltip("Upgrades will be displayed in green text when this is true. Also affects tooltips showing that this upgrade was added to the card.")]
    private bool useUpgradeHighlightTextTags = true;

    [SerializeField]
    private bool isUnitSynthesisUpgrade;

    [SerializeField]
    [Tooltip("This upgrade can only be added to a CardStateModifiers once.")]
    private bool isUnique;

    [SerializeField]
    private CharacterData sourceSynthesisUnit;

    /// <summary>
    /// Starter is the default value for every new asset.
    /// </summary>
    [SerializeField]
    [Tooltip("Leave this as starter for most cards")]
    private CollectableRarity linkedPactDuplicateRarity = CollectableRarity.Starter;

    [SerializeField]
    private int bonusDamage;

    [SerializeField]
    private int bonusHP;

    [SerializeField]
    private int costReduction;

    /// <summary>
    /// Kept separate from costReduction so that cards whose cost is all remaining energy can be
    /// reduced on their own terms.
    /// </summary>
    [SerializeField]
    private int xCostReduction;

    [SerializeField]
    private int bonusHeal;

    [SerializeField]
    private int bonusSize;

    [SerializeField]
    private List<StatusEffectStackData> statusEffectUpgrades;

    [SerializeField]
    private List<CardTraitData> traitDataUpgrades;

    [SerializeField]
    private List<string> removeTraitUpgrades;

    [SerializeField]
    private List<CharacterTriggerData> triggerUpgrades = new List<CharacterTriggerData>();

    [SerializeField]
    private List<CardTriggerEffectData> cardTriggerUpgrades = new List<CardTriggerEffectData>();

    [SerializeField]
    private List<RoomModifierData> roomModifierUpgrades = new List<RoomModifierData>();

    /// <summary>
    /// Each mask limits which cards may take this upgrade; MergeFilters unions lists, and for
    /// single-value fields the first non-default value wins.
    /// </summary>
    [SerializeField]
    private List<CardUpgradeMaskData> filters = new List<CardUpgradeMaskData>();

    [SerializeField] 
    private List<CardUpgradeData> upgradesToRemove = new List<CardUpgradeData>();

    //=================================================================================
    // PUBLIC FUNCTIONS
    //=================================================================================

    public string GetAssetKey() { return name; }

    public string GetUpgradeTitleKey() { return upgradeTitleKey; }
    public string GetUpgradeDescriptionKey() { return upgradeDescriptionKey; }
    public string GetUpgradeNotificationKey() { return upgradeNotificationKey; }

    public Sprite GetUpgradeIcon() { return upgradeIcon; }

    public bool GetHideUpgradeIconOnCard() { return hideUpgradeIconOnCard; }

    public bool GetUseUpgradeHighlightTextTags() { return useUpgradeHighlightTextTags; }

    public bool IsUnitSynthesisUpgrade() { return isUnitSynthesisUpgrade; }
    /// <summary>
    /// Returns null whenever the synthesis flag is off, even if a unit is assigned in the
    /// inspector.
    /// </summary>
    public CharacterData GetSourceSynthesisUnit() { return isUnitSynthesisUpgrade ? sourceSynthesisUnit : null; }
    public bool IsUnique() { return isUnique; }

    public CollectableRarity GetLinkedPactDuplicateRarity() { return linkedPactDuplicateRarity; }
    /// <summary>
    /// Writes straight to the loaded asset, so every holder of this upgrade sees the new rarity.
    /// </summary>
    public void InternalSetLinkedPactDuplicateRarity(CollectableRarity rarity) { linkedPactDuplicateRarity = rarity; }

    public int GetBonusDamage() { return bonusDamage; }
    public int GetBonusHP() { return bonusHP; }
    public int GetCostReduction() { return costReduction; }
    public int GetXCostReduction() { return xCostReduction; }
    public int GetBonusHeal() { return bonusHeal; }
    public int GetBonusSize() { return bonusSize; }
    public List<StatusEffectStackData> GetStatusEffectUpgrades() { return statusEffectUpgrades; }

    public bool HasUnitStatUpgrade()
    {
        // Damage counts only when it is nonzero and differs from the heal bonus. For example,
        // damage 5 and heal 5 with HP 0 and size 0 returns false, while damage 5 and heal 0
        // returns true.
        return (bonusDamage != 0 && bonusDamage != bonusHeal) || bonusHP != 0 || bonusSize != 0;
    }

    /// <summary>
    /// These getters hand out the stored lists themselves, so adding to a returned list changes
    /// this upgrade's data.
    /// </summary>
    public List<CardTraitData> GetTraitDataUpgrades() { return traitDataUpgrades; }
    public List<string> GetRemoveTraitUpgrades() { return removeTraitUpgrades; }
    public List<CharacterTriggerData> GetTriggerUpgrades() { return triggerUpgrades; }
    public List<CardTriggerEffectData> GetCardTriggerUpgrades() { return cardTriggerUpgrades; }
    public List<RoomModifierData> GetRoomModifierUpgrades() { return roomModifierUpgrades; }
    public List<CardUpgradeMaskData> GetFilters() { return filters; }
    public List<CardUpgradeData> GetUpgradesToRemove() { return upgradesToRemove; }
}
