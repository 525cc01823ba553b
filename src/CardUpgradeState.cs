/*
 * Holds one upgrade's values: stat bonuses, status stacks, trait, trigger and room-modifier
 * changes, filters, and display data. It can be blanked with Setup(), filled from an upgrade data
 * asset, or copied from another state. Only the id, the stat integers, the status list and the
 * highlight flag are serialized. On load, LoadFromFile finds the asset by id and refills the rest
 * while keeping the saved stats. MergePreviousUpgrade splits values between a new upgrade and an
 * older one, so that each stat ends up held by only one of them.
 */
#define LANSALIX_LOGGING_ENABLED

using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

[System.Serializable]
public sealed class CardUpgradeState : IFromFileLoadable
{

#region Local Fields

    /// <summary>
    /// These display keys are not serialized and are refilled from the asset by the Setup
    /// overloads.
    /// </summary>
    private string assetName;
    private string upgradeTitleKey;
    private string upgradeDescriptionKey;
    private string upgradeNotificationKey;

    /// <summary>
    /// This is the key LoadFromFile uses to find the upgrade asset after deserialization.
    /// </summary>
    [SerializeField] private string cardUpgradeDataId;
    [SerializeField] private int attackDamage;
    [SerializeField] private int additionalHP;
    [SerializeField] private int costReduction;
    [SerializeField] private int xCostReduction;
    [SerializeField] private int additionalHeal;
    [SerializeField] private int additionalSize;
    [SerializeField] private List<StatusEffectStackData> statusEffectUpgrades = new List<StatusEffectStackData>();
    [SerializeField] private bool useUpgradeHighlightTextTags;

    /// <summary>
    /// Not serialized and never read from the asset. It changes only through its setter,
    /// Setup(CardUpgradeState), CopyValues or merging.
    /// </summary>
    private int attackDamageBuff;
    private List<CardTraitData> traitDataUpgrades;
    private List<string> removeTraitUpgrades;
    private List<CharacterTriggerData> triggerUpgrades;
    private List<CardTriggerEffectData> cardTriggerUpgrades;
    private List<RoomModifierData> roomModifierUpgrades;
    private List<CardUpgradeMaskData> filters;
    private List<CardUpgradeData> upgradesToRemove;
    private Sprite upgradeIcon;
    private bool hideUpgradeIconOnCard;

    private bool isUnitSynthesisUpgrade;

    private bool isUnique;

    private CharacterData sourceSynthesisUnit;
    private CollectableRarity linkedPactDuplicateRarity;

    /// <summary>
    /// Both Setup overloads that do not take a state reset this to false. Neither
    /// Setup(CardUpgradeState) nor CopyValues copies it.
    /// </summary>
    private bool removeOnDiscard;

    #endregion // Local Fields

    public string GetCardUpgradeDataId()
    {
        return cardUpgradeDataId;
    }
    public void SetCardUpgradeDataId(string setId)
    {
        cardUpgradeDataId = setId;
    }

    /// <summary>
    /// Produces a blank upgrade: empty strings, zero stats and empty lists. The icon, hide-icon,
    /// synthesis, uniqueness, source-unit and rarity fields keep whatever values they had. Callers
    /// that build upgrades by hand call this before the setters.
    /// </summary>
    public void Setup()
    {
        assetName = string.Empty;
        cardUpgradeDataId = string.Empty;
        upgradeTitleKey = string.Empty;
        upgradeDescriptionKey = string.Empty;
        upgradeNotificationKey = string.Empty;
        useUpgradeHighlightTextTags = true;
        attackDamage = 0;
        attackDamageBuff = 0;
        additionalHP = 0;
        costReduction = 0;
        xCostReduction = 0;
        additionalHeal = 0;
        additionalSize = 0;
        statusEffectUpgrades = new List<StatusEffectStackData>();

        traitDataUpgrades = new List<CardTraitData>();
        removeTraitUpgrades = new List<string>();
        triggerUpgrades = new List<CharacterTriggerData>();
        cardTriggerUpgrades = new List<CardTriggerEffectData>();
        roomModifierUpgrades = new List<RoomModifierData>();
        filters = new List<CardUpgradeMaskData>();
        upgradesToRemove = new List<CardUpgradeData>();
        removeOnDiscard = false;
    }
    /// <summary>
    /// Display, list and flag data always come from the asset. When skipPersistentData is true, the
    /// id, the stats and the status list keep their current values. LoadFromFile passes true so
    /// that saved values survive.
    /// </summary>
    public void Setup(CardUpgradeData upgradeData, bool skipPersistentData = false)
    {
        Log.Verbose(LogGroups.Gameplay, "Running CardUpgradeState.Setup for " + upgradeData.GetAssetKey());
        assetName = upgradeData.GetAssetKey();
        upgradeTitleKey = upgradeData.GetUpgradeTitleKey();
        upgradeDescriptionKey = upgradeData.GetUpgradeDescriptionKey();
        upgradeNotificationKey = upgradeData.GetUpgradeNotificationKey();
        useUpgradeHighlightTextTags = upgradeData.GetUseUpgradeHighlightTextTags();

        if (!skipPersistentData)
        {
            cardUpgradeDataId = upgradeData.GetID();
            attackDamage = upgradeData.GetBonusDamage();
            additionalHP = upgradeData.GetBonusHP();
            costReduction = upgradeData.GetCostReduction();
            xCostReduction = upgradeData.GetXCostReduction();
            additionalHeal = upgradeData.GetBonusHeal();
            additionalSize = upgradeData.GetBonusSize();
            // Each status entry is copied, so later stack changes here do not alter the asset's
            // entries.
            statusEffectUpgrades = CopyStatusEffectUpgrades(upgradeData.GetStatusEffectUpgrades());
        }

        // Each list is a new List over the same elements. Adding or removing entries, as merging
        // does, leaves the asset's lists unchanged, but the element objects themselves are shared.
        traitDataUpgrades = new List<CardTraitData>(upgradeData.GetTraitDataUpgrades());
        removeTraitUpgrades = new List<string>(upgradeData.GetRemoveTraitUpgrades());
        triggerUpgrades = new List<CharacterTriggerData>(upgradeData.GetTriggerUpgrades());
        cardTriggerUpgrades = new List<CardTriggerEffectData>(upgradeData.GetCardTriggerUpgrades());
        roomModifierUpgrades = new List<RoomModifierData>(upgradeData.GetRoomModifierUpgrades());
        upgradesToRemove = new List<CardUpgradeData>(upgradeData.GetUpgradesToRemove());
        filters = new List<CardUpgradeMaskData>(upgradeData.GetFilters());
        upgradeIcon = upgradeData.GetUpgradeIcon();
        hideUpgradeIconOnCard = upgradeData.GetHideUpgradeIconOnCard();
        isUnitSynthesisUpgrade = upgradeData.IsUnitSynthesisUpgrade();
        isUnique = upgradeData.IsUnique();
        sourceSynthesisUnit = upgradeData.GetSourceSynthesisUnit();
        linkedPactDuplicateRarity = upgradeData.GetLinkedPactDuplicateRarity();
        removeOnDiscard = false;
    }

    /// <summary>
    /// Expects cardUpgradeDataId to be already set by deserialization. If no asset has that id, the
    /// method logs an error, returns false and leaves the non-serialized fields as they were.
    /// </summary>
    public bool LoadFromFile(AllGameData allGameData, SaveManager saveManager)
    {
        CardUpgradeData cardUpgradeData = allGameData.FindCardUpgradeData(cardUpgradeDataId);
        if (cardUpgradeData == null)
        {
            Log.Error(LogGroups.Save, $"Failed to find card upgrade data with ID {cardUpgradeDataId} while loading save file.");
            return false;
        }

        Setup(cardUpgradeData, skipPersistentData: true);
        return true;
    }

    /// <summary>
    /// Full copy from another state, including id, buff and display data. Status entries are copied
    /// one by one. The other lists get new containers over the same elements. removeOnDiscard is
    /// not copied.
    /// </summary>
    public void Setup(CardUpgradeState upgradeState)
    {
        Log.Verbose(LogGroups.Gameplay, "Running CardUpgradeState.Setup for " + upgradeState.GetAssetName());
        assetName = upgradeState.GetAssetName();
        cardUpgradeDataId = upgradeState.GetCardUpgradeDataId();
        upgradeTitleKey = upgradeState.GetUpgradeTitleKey();
        upgradeDescriptionKey = upgradeState.GetUpgradeDescriptionKey();
        upgradeNotificationKey = upgradeState.GetUpgradeNotificationKey();
        useUpgradeHighlightTextTags = upgradeState.GetUseUpgradeHighlightTextTags();
        attackDamage = upgradeState.GetAttackDamage();
        attackDamageBuff = upgradeState.GetAttackDamageBuff();
        additionalHP = upgradeState.GetAdditionalHP();
        costReduction = upgradeState.GetCostReduction();
        xCostReduction = upgradeState.GetXCostReduction();
        additionalHeal = upgradeState.GetAdditionalHeal();
        additionalSize = upgradeState.GetAdditionalSize();
        statusEffectUpgrades = CopyStatusEffectUpgrades(upgradeState.GetStatusEffectUpgrades());

        traitDataUpgrades = new List<CardTraitData>(upgradeState.GetTraitDataUpgrades());
        removeTraitUpgrades = new List<string>(upgradeState.GetRemoveTraitUpgrades());
        triggerUpgrades = new List<CharacterTriggerData>(upgradeState.GetTriggerUpgrades());
        cardTriggerUpgrades = new List<CardTriggerEffectData>(upgradeState.GetCardTriggerUpgrades());
        upgradesToRemove = new List<CardUpgradeData>(upgradeState.GetUpgradesToRemove());
        roomModifierUpgrades = new List<RoomModifierData>(upgradeState.GetRoomModifierUpgrades());
        filters = new List<CardUpgradeMaskData>(upgradeState.GetFilters());
        upgradeIcon = upgradeState.GetUpgradeIcon();
        hideUpgradeIconOnCard = upgradeState.GetHideUpgradeIconOnCard();
        isUnitSynthesisUpgrade = upgradeState.IsUnitSynthesisUpgrade();
        isUnique = upgradeState.IsUnique();
        sourceSynthesisUnit = upgradeState.GetSourceSynthesisUnit();
        linkedPactDuplicateRarity = upgradeState.GetLinkedPactDuplicateRarity();
    }

    /// <summary>
    /// Copies only the stat integers and a copy of the status list. The id, display data and the
    /// other lists stay as they are.
    /// </summary>
    public void CopyValues(CardUpgradeState upgradeState)
    {
        attackDamage = upgradeState.GetAttackDamage();
        attackDamageBuff = upgradeState.GetAttackDamageBuff();
        additionalHP = upgradeState.GetAdditionalHP();
        costReduction = upgradeState.GetCostReduction();
        xCostReduction = upgradeState.GetXCostReduction();
        additionalHeal = upgradeState.GetAdditionalHeal();
        additionalSize = upgradeState.GetAdditionalSize();
        statusEffectUpgrades = CopyStatusEffectUpgrades(upgradeState.GetStatusEffectUpgrades());
    }

    public void SetAttackDamage(int setAttackDamage)
    {
        attackDamage = setAttackDamage;
    }
    public int GetAttackDamage()
    {
        return attackDamage;
    }
    public void SetAttackDamageBuff(int setAttackDamageBuff)
    {
        attackDamageBuff = setAttackDamageBuff;
    }
    public int GetAttackDamageBuff()
    {
        return attackDamageBuff;
    }
    public void SetAdditionalHP(int setAdditionalHP)
    {
        additionalHP = setAdditionalHP;
    }
    public int GetAdditionalHP()
    {
        return additionalHP;
    }
    public void SetCostReduction(int setCostReduction)
    {
        costReduction = setCostReduction;
    }
    public int GetCostReduction()
    {
        return costReduction;
    }
    public void SetXCostReduction(int setCostReduction)
    {
        xCostReduction = setCostReduction;
    }
    public int GetXCostReduction()
    {
        return xCostReduction;
    }
    public void SetAdditionalHeal(int setAdditionalHeal)
    {
        additionalHeal = setAdditionalHeal;
    }
    public int GetAdditionalHeal()
    {
        return additionalHeal;
    }
    public void SetAdditionalSize(int setAdditionalSize)
    {
        additionalSize = setAdditionalSize;
    }
    public int GetAdditionalSize()
    {
        return additionalSize;
    }

    public string GetAssetName()
    {
        return assetName;
    }
    public string GetUpgradeTitleKey()
    {
        return upgradeTitleKey;
    }
    public string GetUpgradeTitle()
    {
        // Localizes on every call; the key itself is stored unlocalized.
        return upgradeTitleKey.Localize();
    }
    public string GetUpgradeDescriptionKey()
    {
        return upgradeDescriptionKey;
    }
    public string GetUpgradeNotificationKey()
    {
        return upgradeNotificationKey;
    }

    public bool GetUseUpgradeHighlightTextTags()
    {
        return (useUpgradeHighlightTextTags);
    }

    /// <summary>
    /// Returns null when the key has no translation, so callers must handle a missing notification.
    /// </summary>
    public string GetUpgradeNotification()
    {
        if (!upgradeNotificationKey.HasTranslation())
        {
            return null;
        }
        return upgradeNotificationKey.Localize();
    }

    /// <summary>
    /// Adds to the first entry with the same id, or appends a new entry. For example, an id already
    /// at count 2 plus 3 stacks gives one entry at 5, not two entries.
    /// </summary>
    public void AddStatusEffectUpgradeStacks(string statusId, int numStacks)
    {
        bool found = false;
        foreach (StatusEffectStackData statusEffectToUpgrade in statusEffectUpgrades)
        {
            if (statusEffectToUpgrade.statusId == statusId)
            {
                statusEffectToUpgrade.count += numStacks;
                found = true;
                break;
            }
        }
        if (!found)
        {
            StatusEffectStackData newStatusBuff = new StatusEffectStackData();
            newStatusBuff.statusId = statusId;
            newStatusBuff.count = numStacks;
            statusEffectUpgrades.Add(newStatusBuff);
        }
    }
    /// <summary>
    /// Returns the live list, so changes made by a caller alter this state.
    /// </summary>
    public List<StatusEffectStackData> GetStatusEffectUpgrades()
    {
        return statusEffectUpgrades;
    }

    public bool HasStatusEffect(string statusId)
    {
        foreach (StatusEffectStackData stack in GetStatusEffectUpgrades())
        {
            if (stack.statusId == statusId)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Builds a new list at the source's capacity holding a Copy of each entry. A null source
    /// throws when the foreach reaches it.
    /// </summary>
    public static List<StatusEffectStackData> CopyStatusEffectUpgrades(List<StatusEffectStackData> statusEffectUpgradesSrc)
    {
        List<StatusEffectStackData> copiedStatuses = new List<StatusEffectStackData>(statusEffectUpgradesSrc.Capacity);
        foreach (StatusEffectStackData statusEffectStack in statusEffectUpgradesSrc)
        {
            copiedStatuses.Add(statusEffectStack.Copy());
        }
        return copiedStatuses;
    }

    public List<CardTraitData> GetTraitDataUpgrades()
    {
        return traitDataUpgrades;
    }
    public List<string> GetRemoveTraitUpgrades()
    {
        return removeTraitUpgrades;
    }
    public List<CharacterTriggerData> GetTriggerUpgrades()
    {
        return triggerUpgrades;
    }
    public List<CardTriggerEffectData> GetCardTriggerUpgrades()
    {
        return cardTriggerUpgrades;
    }
    public List<CardUpgradeData> GetUpgradesToRemove()
    {
        return upgradesToRemove;
    }
    public List<RoomModifierData> GetRoomModifierUpgrades()
    {
        return roomModifierUpgrades;
    }
    public List<CardUpgradeMaskData> GetFilters()
    {
        return filters;
    }
    public Sprite GetUpgradeIcon()
    {
        return upgradeIcon;
    }
    public bool GetHideUpgradeIconOnCard()
    {
        return hideUpgradeIconOnCard;
    }

    /// <summary>
    /// The icon is shown only when one is set and it is not marked hidden.
    /// </summary>
    public bool ShouldShowIcon()
    {
        return (upgradeIcon != null && !hideUpgradeIconOnCard);
    }

    public void SetRemoveOnDiscard(bool setRemoveOnDiscard)
    {
        removeOnDiscard = setRemoveOnDiscard;
    }
    public bool GetRemoveOnDiscard()
    {
        return removeOnDiscard;
    }
    public bool IsUnitSynthesisUpgrade()
    {
        return isUnitSynthesisUpgrade;
    }
    public CharacterData GetSourceSynthesisUnit()
    {
        return sourceSynthesisUnit;
    }
    public bool IsUnique()
    {
        return isUnique;
    }

    public CollectableRarity GetLinkedPactDuplicateRarity()
    {
        return linkedPactDuplicateRarity;
    }

    /// <summary>
    /// Splits values between this new upgrade and the older one. Equal stats are zeroed here, and
    /// differing stats are zeroed on the old one. For example, new 5 and old 5 become 0 and 5,
    /// while new 7 and old 5 become 7 and 0. Each list of the old upgrade keeps only entries also
    /// found in the new one, and those matches are removed from the new list. upgradesToRemove and
    /// filters are not merged.
    /// </summary>
    public void MergePreviousUpgrade(CardUpgradeState oldUpgrade)
    {
        MergeStat(ref attackDamage, ref oldUpgrade.attackDamage);
        MergeStat(ref attackDamageBuff, ref oldUpgrade.attackDamageBuff);
        MergeStat(ref additionalHP, ref oldUpgrade.additionalHP);
        MergeStat(ref costReduction, ref oldUpgrade.costReduction);
        MergeStat(ref xCostReduction, ref oldUpgrade.xCostReduction);
        MergeStat(ref additionalHeal, ref oldUpgrade.additionalHeal);
        MergeStat(ref additionalSize, ref oldUpgrade.additionalSize);
        MergeList(statusEffectUpgrades, oldUpgrade.statusEffectUpgrades, StatusEffectStackData.Equals);
        MergeList(traitDataUpgrades, oldUpgrade.traitDataUpgrades, CardTraitData.Matches);
        MergeList(removeTraitUpgrades, oldUpgrade.removeTraitUpgrades, string.Equals);
        MergeList(triggerUpgrades, oldUpgrade.triggerUpgrades, CharacterTriggerData.Matches);
        MergeList(cardTriggerUpgrades, oldUpgrade.cardTriggerUpgrades, CardTriggerEffectData.Matches);
        MergeList(roomModifierUpgrades, oldUpgrade.roomModifierUpgrades, RoomModifierData.Matches);
    }

    /// <summary>
    /// On equality the new value becomes the default. Otherwise the old value does, so one of the
    /// pair always ends at zero.
    /// </summary>
    private void MergeStat<T>(ref T newStat, ref T oldStat)
    {
        if (newStat.Equals(oldStat))
        {
            newStat = default(T);
        }
        else
        {
            oldStat = default(T);
        }
    }

    /// <summary>
    /// Each old entry consumes at most one matching new entry. For example, if old has two equal
    /// entries and new has one, the first old entry checked removes the new match. The second old
    /// entry then finds nothing and is removed from old.
    /// </summary>
    private void MergeList<T>(List<T> newList, List<T> oldList, System.Func<T, T, bool> comparer)
    {
        // Walking backwards keeps RemoveAt(i) from shifting entries that have not been visited
        // yet.
        for (int i = oldList.Count - 1; i >= 0; i--)
        {
            bool foundDuplicate = false;
            for (int j = newList.Count - 1; j >= 0; j--)
            {
                if (comparer(oldList[i], newList[j]) == true)
                {
                    newList.RemoveAt(j);
                    foundDuplicate = true;
                    break;
                }
            }
            if (!foundDuplicate)
            {
                oldList.RemoveAt(i);
            }
        }
    }
}
