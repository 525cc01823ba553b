/*
 * Holds a card's stat additions, upgrade states, trait replacements, spell-only temporary traits
 * and the IDs of card states merged into it. Each stat getter turns one flat addition plus every
 * upgrade's contribution into a list of non-zero deltas. The static GetUpgradedStatValue applies
 * those lists, from one or more modifier sets, to a base stat within per-stat bounds. Merged cards
 * are kept only as IDs and resolved through SaveManager each time they are needed. Every change to
 * upgrades, trait replacements or temporary traits bumps CombinedTraitsDirtyCount, so a holder
 * that caches combined traits can tell when they changed.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

[Serializable]
public sealed class CardStateModifiers : IFromFileLoadable
{
    /// <summary>
    /// Lower and upper stat bounds used by GetUpgradedStatValue through the two tables below.
    /// </summary>
    private const int MinDamage = 0;
    /// <summary>
    /// Upgraded HP never drops below 1, while damage, cost and heal may reach 0.
    /// </summary>
    private const int WildernessLockedMinHP = 1;
    private const int MinCost = 0;
    private const int MinHeal = 0;
    private const int MinSize = 1;
    
    private const int MaxCost = 99;
    private const int MaxSize = 6;

    /// <summary>
    /// XCost has no entry, so GetUpgradedStatValue gives it a floor of int.MinValue.
    /// </summary>
    private static readonly Dictionary<StatType, int> StatFloors = new()
    {
        [StatType.Damage] = MinDamage,
        [StatType.HP] = WildernessLockedMinHP,
        [StatType.Cost] = MinCost,
        [StatType.Heal] = MinHeal,
        [StatType.Size] = MinSize,
    };
    
    /// <summary>
    /// Only Cost and Size are capped; every other stat gets int.MaxValue as its ceiling.
    /// </summary>
    private static readonly Dictionary<StatType, int> StatCeilings = new()
    {
        [StatType.Cost] = MaxCost,
        [StatType.Size] = MaxSize,
    };

    /// <summary>
    /// Only ever goes up, through SetCombinedTraitsDirty; a reader that keeps the last value it saw
    /// can compare it to learn whether upgrades or traits changed since.
    /// </summary>
    public int CombinedTraitsDirtyCount { get; private set; } = 1;
    
    /// <summary>
    /// Both names are stored as Type.ToString() strings, matching how AddTraitReplacement builds
    /// and compares them.
    /// </summary>
    [Serializable]
    public struct CardTraitReplacements
    {
        public string oldTrait;
        public string newTrait;
    }

    [Serializable]
    public enum StatType
    {
        Damage,
        HP,
        Cost,
        Heal,
        Size,
        XCost,
    }
    
    /// <summary>
    /// Flat per-scenario additions, changed only through the Increment methods, CopyUpgradesTo and
    /// ResetScenarioModifiers; each becomes the first entry of its stat's delta list when non-zero.
    /// </summary>
    [SerializeField] private int additionalDamage;
    [SerializeField] private int additionalMaxHP;
    [SerializeField] private int additionalCost;
    [SerializeField] private int additionalXCost;
    [SerializeField] private int additionalHeal;
    [SerializeField] private int additionalSize;
    /// <summary>
    /// Entries are only added when both title and body are non-empty.
    /// </summary>
    [SerializeField] private List<KeyValuePair<string, string>> additionalStatTooltips = new();

    //This stores the cardTraits this card had on the map.
    [SerializeField] private List<CardTraitReplacements> cardTraitReplacements = new();
    //This stores the CardUpgrades this card had on the map.
    [SerializeField] private List<CardUpgradeState> cardUpgrades = new();

    /// <summary>
    /// Keys into SaveManager's store of merged card states, added in merge order.
    /// </summary>
    [SerializeField] private List<int> mergedCardStateIDs = new();

    //Only for isTemporary when upgrading a card during a spell, this is NOT saved to file
    private List<CardTraitState> temporaryTraits = new();

    /// <summary>
    /// Clears scenario-only state but keeps upgrades, trait replacements and merged card IDs.
    /// </summary>
    public void ResetScenarioModifiers()
    {
        additionalDamage = 0;
        additionalMaxHP = 0;
        additionalCost = 0;
        additionalXCost = 0;
        additionalHeal = 0;
        additionalSize = 0;
        additionalStatTooltips.Clear();
        temporaryTraits.Clear();
        SetCombinedTraitsDirty();
    }

    /// <summary>
    /// Upgrades and scenario values go, while trait replacements and merged cards stay; the dirty
    /// counter rises twice, once through ResetScenarioModifiers.
    /// </summary>
    public void ClearAllUpgrades()
    {
        cardUpgrades.Clear();
        ResetScenarioModifiers();
        SetCombinedTraitsDirty();
    }

    /// <summary>
    /// Marks traits dirty before loading, so even a failed load invalidates cached combined traits;
    /// it stops and returns false at the first upgrade or merged state that fails, leaving the rest
    /// unloaded.
    /// </summary>
    public bool LoadFromFile(AllGameData allGameData, SaveManager saveManager)
    {
        SetCombinedTraitsDirty();
        foreach (CardUpgradeState t in cardUpgrades)
        {
            if (!t.LoadFromFile(allGameData, saveManager))
            {
                return false;
            }
        }

        foreach (int cardStateId in mergedCardStateIDs)
        {
            CardState currentMergedState = saveManager.GetMergedCardState(cardStateId);
            if (!currentMergedState.LoadFromFile(allGameData, saveManager))
            {
                return false;
            }
        }
        
        return true;
    }

    /// <summary>
    /// Rebuilds each merged state from the CardData its data ID points to, found through
    /// SaveManager's game data.
    /// </summary>
    public void SetupMergeCardStates(RelicManager relicManager, SaveManager saveManager)
    {
        foreach (int cardStateId in mergedCardStateIDs)
        {
            CardState currentMergedState = saveManager.GetMergedCardState(cardStateId);
            CardData sourceCard = saveManager.GetAllGameData().FindCardData(currentMergedState.GetCardDataID());
            currentMergedState.Setup(sourceCard, relicManager, saveManager, false);
        }
    }

    /// <summary>
    /// Returns the live list, so changes made through it skip the dirty counter.
    /// </summary>
    public List<CardUpgradeState> GetCardUpgrades()
    {
        return cardUpgrades;
    }

    public bool HasUpgrades()
    {
        return cardUpgrades.Count > 0;
    }

    /// <summary>
    /// Matches with the == operator on the instance passed in, not by upgrade data ID as
    /// AddUpgrade's uniqueness check does.
    /// </summary>
    public bool HasUpgrade(CardUpgradeState cardUpgradeState)
    {
        foreach (CardUpgradeState upgrade in cardUpgrades)
        {
            if (upgrade == cardUpgradeState)
            {
                return true;
            }
        }

        return false;
    }

    public void AddUpgrade(CardUpgradeState upgradeState, CardStateModifiers nonTemporaryModifiers = null)
    {
        // A unique upgrade is dropped silently if one with the same data ID is already present;
        // non-unique upgrades can stack.
        if (upgradeState.IsUnique())
        {
            foreach (CardUpgradeState state in cardUpgrades)
            {
                if (state.GetCardUpgradeDataId() == upgradeState.GetCardUpgradeDataId())
                { 
                    return; 
                }
            }
        }
        
        cardUpgrades.Add(upgradeState);
        SetCombinedTraitsDirty();
    }

    public void RemoveUpgrade(CardUpgradeState upgradeState)
    {
        cardUpgrades.Remove(upgradeState);
        SetCombinedTraitsDirty();
    }

    /// <summary>
    /// For an empty list the index asked for is -1.
    /// </summary>
    public CardUpgradeState GetMostRecentUpgrade()
    {
        return cardUpgrades.GetValueOrDefault(cardUpgrades.Count - 1);
    }

    /// <summary>
    /// Temporary traits are not serialized, so they do not survive a save and load.
    /// </summary>
    public void AddTemporaryTrait(CardTraitState cardTraitState)
    {
        temporaryTraits.Add(cardTraitState);
        SetCombinedTraitsDirty();
    }

    public void RemoveTemporaryTrait(CardTraitState cardTraitState)
    {
        temporaryTraits.Remove(cardTraitState);
        SetCombinedTraitsDirty();
    }

    public List<CardTraitState> GetTemporaryTraits()
    {
        return temporaryTraits;
    }

    public void ClearTemporaryTraits()
    {
        temporaryTraits.Clear();
        SetCombinedTraitsDirty();
    }

    /// <summary>
    /// Combines a base stat with the deltas of every modifier set given, in argument order; null
    /// sets and a null array are skipped.
    /// </summary>
    public static int GetUpgradedStatValue(int baseStat, StatType statType, params CardStateModifiers[] cardStateModifiers)
    {
        if (!StatFloors.TryGetValue(statType, out int statFloor))
        {
            statFloor = int.MinValue;
        }
        
        if (!StatCeilings.TryGetValue(statType, out int statCeiling))
        {
            statCeiling = int.MaxValue;
        }
        
        // The base is clamped first, so a base cost of 120 starts at 99.
        int upgradedStat = Mathf.Clamp(baseStat, statFloor, statCeiling);
        if (cardStateModifiers != null)
        {
            foreach (CardStateModifiers modifiers in cardStateModifiers)
            {
                if (modifiers == null)
                {
                    continue;
                }
                
                // A stat with no matching case leaves the list null and adds nothing.
                List<int> statValues = null;
                switch (statType)
                {
                    case StatType.Cost: statValues = modifiers.GetAdditionalCost(); break;
                    case StatType.XCost: statValues = modifiers.GetAdditionalXCost(); break;
                    case StatType.Damage: statValues = modifiers.GetAdditionalDamage(); break;
                    case StatType.HP: statValues = modifiers.GetAdditionalHP(); break;
                    case StatType.Heal: statValues = modifiers.GetAdditionalHeal(); break;
                    case StatType.Size: statValues = modifiers.GetAdditionalSize(); break;
                }

                if (statValues != null)
                {
                    foreach (int statModifierVal in statValues)
                    {
                        // Small deltas are added unclamped and may pass the bounds for a while:
                        // cost 2 with deltas -5 then +2 goes to -3, then -1, and the final clamp
                        // gives 0. A delta of 99 or more in size is clamped at once: cost 3 with
                        // -99 then +1 becomes 0, then 1.
                        if (Mathf.Abs(statModifierVal) >= 99) //We use an int val of 99 to apply an absolute stat setting
                        {
                            upgradedStat = Mathf.Clamp(upgradedStat + statModifierVal, statFloor, statCeiling);
                        }
                        else
                        {
                            upgradedStat += statModifierVal;
                        }
                    }
                }
            }
        }

        // The final clamp keeps the result within bounds whatever the order of deltas.
        return Mathf.Clamp(upgradedStat, statFloor, statCeiling);
    }

    public List<int> GetAdditionalDamage()
    {
        return GetStatValues(additionalDamage, upgrade => upgrade.GetAttackDamage());
    }

    public List<int> GetAdditionalHP()
    {
        return GetStatValues(additionalMaxHP, upgrade => upgrade.GetAdditionalHP());
    }

    /// <summary>
    /// A cost reduction is negated so it lowers cost: a reduction of 1 becomes a delta of -1.
    /// </summary>
    public List<int> GetAdditionalCost()
    {
        return GetStatValues(additionalCost, upgrade => -upgrade.GetCostReduction());
    }

    public List<int> GetAdditionalXCost()
    {
        return GetStatValues(additionalXCost, upgrade => upgrade.GetXCostReduction());
    }

    public List<int> GetAdditionalHeal()
    {
        return GetStatValues(additionalHeal, upgrade => upgrade.GetAdditionalHeal());
    }

    public List<int> GetAdditionalSize()
    {
        return GetStatValues(additionalSize, upgrade => upgrade.GetAdditionalSize());
    }

    /// <summary>
    /// Puts the flat addition first and then each upgrade's value in list order, dropping zeros, so
    /// an empty list means the stat is unmodified; the capacity covers the flat value plus one
    /// entry per upgrade.
    /// </summary>
    private List<int> GetStatValues(int additionalStat, Func<CardUpgradeState, int> cardUpgradeStatGetter)
    {
        List<int> statValues = new(cardUpgrades.Count + 1);

        if (additionalStat != 0)
        {
            statValues.Add(additionalStat);
        }

        foreach (CardUpgradeState upgradeState in cardUpgrades)
        {
            int value = cardUpgradeStatGetter.Invoke(upgradeState);
            if (value != 0)
            { 
                statValues.Add(value);
            }
        }

        return statValues;
    }
    
    public List<KeyValuePair<string, string>> GetAdditionalStatTooltips()
    {
        return additionalStatTooltips;
    }

    public void AddAdditionalStatTooltip(string title, string body)
    {
        if (!string.IsNullOrEmpty(title) && !string.IsNullOrEmpty(body))
        {
            additionalStatTooltips.Add(new KeyValuePair<string, string>(title, body));
        }
    }

    /// <summary>
    /// Pairs each merged card's body with the name at the same position; the header is a localized
    /// format filled with the 1-based merge index and that name.
    /// </summary>
    public List<KeyValuePair<string, string>> GetMergeCardTooltips(SaveManager saveManager)
    {
        List<KeyValuePair<string, string>> tooltips = new List<KeyValuePair<string, string>>();
        List<string> mergedCardNames = GetMergeCardNames(saveManager);
        List<string> mergedCardBodies = GetMergeCardDescriptions(saveManager);
        for (int i = 0; i < mergedCardBodies.Count; i++)
        {
            string header = string.Format("SpellMerge_Effect".Localize(), i + 1, mergedCardNames[i]);
            tooltips.Add(new KeyValuePair<string, string>(header, mergedCardBodies[i]));
        }

        return tooltips;
    }

    public void IncrementAdditionalDamage(int value)
    {
        IncrementStat(ref additionalDamage, value);
    }

    public void IncrementAdditionalHP(int value)
    {
        IncrementStat(ref additionalMaxHP, value);
    }

    public void IncrementAdditionalCost(int value)
    {
        IncrementStat(ref additionalCost, value);
    }

    public void IncrementAdditionalXCost(int value)
    {
        IncrementStat(ref additionalXCost, value);
    }
    
    public void IncrementAdditionalHeal(int value)
    {
        IncrementStat(ref additionalHeal, value);
    }
    
    public void IncrementAdditionalSize(int value)
    {
        IncrementStat(ref additionalSize, value);
    }

    /// <summary>
    /// Adds without clamping; bounds apply only when GetUpgradedStatValue reads the values.
    /// </summary>
    private void IncrementStat(ref int stat, int value)
    {
        stat += value;
    }

    public bool HasModifiedDamage()
    {
        return HasModifiedStat(GetAdditionalDamage());
    }

    public bool HasModifiedHP()
    {
        return HasModifiedStat(GetAdditionalHP());
    }

    public bool HasModifiedCost()
    {
        return HasModifiedStat(GetAdditionalCost());
    }
    
    public bool HasModifiedHeal()
    {
        return HasModifiedStat(GetAdditionalHeal());
    }

    public bool HasModifiedSize()
    {
        return HasModifiedStat(GetAdditionalSize());
    }

    /// <summary>
    /// True when any non-zero delta exists, even if they cancel: +1 and -1 count as modified though
    /// the stat is unchanged.
    /// </summary>
    private bool HasModifiedStat(List<int> stats)
    {
        return stats?.Count > 0;
    }

    /// <summary>
    /// Checks upgrades only; flat scenario additions carry no status effects.
    /// </summary>
    public bool HasStatusEffectUpgrade(string statusId)
    {
        foreach (CardUpgradeState cardUpgrade in cardUpgrades)
        {
            if (cardUpgrade.HasStatusEffect(statusId))
            { 
                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// Overwrites the target's flat stats but appends upgrades, trait replacements and merged IDs
    /// to what the target already has.
    /// </summary>
    public void CopyUpgradesTo(CardStateModifiers targetCardStateModifiers, AllGameData allGameData, List<string> ignoreUpgrades = null)
    {
        if (targetCardStateModifiers == null)
        { 
            return;
        }

        targetCardStateModifiers.additionalDamage = additionalDamage;
        targetCardStateModifiers.additionalMaxHP = additionalMaxHP;
        targetCardStateModifiers.additionalCost = additionalCost;
        targetCardStateModifiers.additionalXCost = additionalXCost;
        targetCardStateModifiers.additionalHeal = additionalHeal;
        targetCardStateModifiers.additionalSize = additionalSize;
        // The list is assigned rather than copied, so both objects share one tooltip list
        // afterwards.
        targetCardStateModifiers.additionalStatTooltips = additionalStatTooltips;
        foreach (CardUpgradeState upgradeState in cardUpgrades)
        {
            string upgradeId = upgradeState.GetCardUpgradeDataId();
            // Upgrades whose data ID is in ignoreUpgrades are not copied.
            if (ignoreUpgrades != null && ignoreUpgrades.Contains(upgradeId))
            {
                continue;
            }
            
            CardUpgradeData cardUpgradeData = allGameData.FindCardUpgradeData(upgradeId);
            CardUpgradeState copiedUpgradeState = new CardUpgradeState();

            // Where the upgrade data is found, a fresh state is set up from it and the old values
            // copied over; otherwise the new state is built from the old state itself.
            if (cardUpgradeData != null)
            {
                copiedUpgradeState.Setup(cardUpgradeData, false);
                copiedUpgradeState.CopyValues(upgradeState);
            }
            else
            {
                copiedUpgradeState.Setup(upgradeState);
            }

            // Going through AddUpgrade means a unique upgrade the target already has is skipped.
            targetCardStateModifiers.AddUpgrade(copiedUpgradeState);
        }

        // Copied without AddTraitReplacement's duplicate check, so a pair the target already has
        // appears twice.
        foreach (CardTraitReplacements trait in cardTraitReplacements)
        {
            targetCardStateModifiers.cardTraitReplacements.Add(new () { oldTrait = trait.oldTrait, newTrait = trait.newTrait});
        }

        // Only IDs are copied, so both objects then refer to the same merged states in
        // SaveManager.
        foreach (int mergedCardId in mergedCardStateIDs)
        {
            targetCardStateModifiers.mergedCardStateIDs.Add(mergedCardId);
        }

        targetCardStateModifiers.SetCombinedTraitsDirty();
    }

    /// <summary>
    /// Skips the pair if the same source and target type names are already recorded; only a real
    /// addition bumps the dirty counter.
    /// </summary>
    public void AddTraitReplacement(Type sourceTraitType, Type targetTraitType)
    {
        //Check to see if we already have a similar replacement
        foreach (CardTraitReplacements existingTrait in cardTraitReplacements)
        {
            if (existingTrait.oldTrait == sourceTraitType.ToString() && existingTrait.newTrait == targetTraitType.ToString())
            {
                return;
            }
        }

        cardTraitReplacements.Add(new CardTraitReplacements(){oldTrait = sourceTraitType.ToString(), newTrait = targetTraitType.ToString()});
        SetCombinedTraitsDirty();
    }

    public List<CardTraitReplacements> GetTraitReplacements()
    {
        return cardTraitReplacements;
    }

    /// <summary>
    /// SaveManager stores the state and returns its ID; the dirty counter is not touched here.
    /// </summary>
    public void AddSourceMergeCard(CardState cardState, SaveManager saveManager)
    {
        int mergedCardId = saveManager.AddMergedCardState(cardState);
        mergedCardStateIDs.Add(mergedCardId);
    }

    public bool HasMergedCards()
    {
        return mergedCardStateIDs != null && mergedCardStateIDs.Count > 0;
    }

    /// <summary>
    /// Concatenates the effects of every merged card in merge order, duplicates included.
    /// </summary>
    public List<CardEffectData> GetMergeCardEffects(SaveManager saveManager)
    {
        List<CardEffectData> mergedCardEffects = new List<CardEffectData>();
        foreach (int mergedCardId in mergedCardStateIDs)
        {
            CardState currentMergedState = saveManager.GetMergedCardState(mergedCardId);
            foreach (CardEffectData effect in currentMergedState.GetEffects())
            {
                mergedCardEffects.Add(effect);
            }
        }

        return mergedCardEffects;
    }

    /// <summary>
    /// Each merged trigger state is reduced to its trigger data.
    /// </summary>
    public List<CardTriggerEffectData> GetMergeCardTriggers(SaveManager saveManager)
    {
        List<CardTriggerEffectData> mergedCardTriggers = new List<CardTriggerEffectData>();
        foreach (int mergedCardId in mergedCardStateIDs)
        {
            CardState currentMergedState = saveManager.GetMergedCardState(mergedCardId);
            foreach (CardTriggerEffectState trigger in currentMergedState.GetTriggers())
            {
                mergedCardTriggers.Add(trigger.GetCardTriggerEffectData());
            }
        }

        return mergedCardTriggers;
    }
    
    /// <summary>
    /// Traits come from each merged card's base CardData, not from its upgraded state; each one
    /// passes through HandleMergedCardTrait, which may also remove an entry already gathered.
    /// </summary>
    public List<CardTraitData> GetMergeCardTraits(SaveManager saveManager)
    {
        List<CardTraitData> mergedCardTraits = new List<CardTraitData>();
        foreach (int mergedCardId in mergedCardStateIDs)
        {
            CardState currentMergedState = saveManager.GetMergedCardState(mergedCardId);
            foreach (CardTraitData trait in saveManager.GetAllGameData().FindCardData(currentMergedState.GetCardDataID()).GetTraits())
            {
                //If we have a duplicate trait try to do some fancy checking. Exhaust and selfpurge shouldnt both exist
                //And CorruptRestricted level, should only set the level to the higher value

                CardTraitData traitToAdd = HandleMergedCardTrait(trait, mergedCardTraits);
                if (traitToAdd != null)
                {
                    mergedCardTraits.Add(traitToAdd);
                }
            }
        }

        return mergedCardTraits;
    }

    /// <summary>
    /// Flattens the upgrade lists of all merged cards into one list of the same upgrade instances.
    /// </summary>
    [CanBeNull]
    private List<CardUpgradeState> GetMergeCardUpgrades(SaveManager saveManager)
    {
        List<CardUpgradeState> mergedCardUpgrades = new List<CardUpgradeState>();
        foreach (int mergedCardId in mergedCardStateIDs)
        {
            CardState currentMergedState = saveManager.GetMergedCardState(mergedCardId);
            foreach (CardUpgradeState upgrade in currentMergedState.GetCardStateModifiers().GetCardUpgrades())
            {
                mergedCardUpgrades.Add(upgrade);
            }
        }

        return mergedCardUpgrades;
    }
    
    /// <summary>
    /// Returns the trait to add or null, and may remove a conflicting entry from mergedTraitDatas.
    /// A trait already present by name is dropped, except that a CorruptRestricted with a higher
    /// int parameter replaces the old one: existing 2 with new 3 keeps 3, while new 1 is dropped.
    /// </summary>
    private CardTraitData HandleMergedCardTrait(CardTraitData traitData, List<CardTraitData> mergedTraitDatas)
    {
        CardTraitData foundTraitData = mergedTraitDatas.Find(data => data.GetTraitStateName() == traitData.GetTraitStateName());
        if (foundTraitData != null) //See if we already have this trait, Corrupt Restricted needs to be an exception and have its own rule
        {
            if (traitData.GetTraitStateName() == typeof(CardTraitCorruptRestricted).ToString() && traitData.GetParamInt() > foundTraitData.GetParamInt())
            {
                mergedTraitDatas.Remove(foundTraitData);
                return traitData;
            }
        
            return null; //Already have this trait so dont add again
        }
        
        //Handle exhaust and self purging traits
        string duplicateTraitToCheck = traitData.GetTraitStateName();
        // Exhaust and SelfPurge exclude each other; whichever order they arrive in, SelfPurge is
        // the one kept.
        if (duplicateTraitToCheck == typeof(CardTraitExhaustState).ToString())
        {
            duplicateTraitToCheck = typeof(CardTraitSelfPurge).ToString();
        } else if (duplicateTraitToCheck == typeof(CardTraitSelfPurge).ToString())
        {
            duplicateTraitToCheck = typeof(CardTraitExhaustState).ToString(); //If existing trait is select purge add the exhaust (and vice versa)
        }
        
        foundTraitData = mergedTraitDatas.Find(data => data.GetTraitStateName() == duplicateTraitToCheck);
        if (foundTraitData != null)
        {
            if (traitData.GetTraitStateName() == typeof(CardTraitExhaustState).ToString())
            {
                return null; //If both exhaust and self purge dont add exhaust (eg Inscription Rot)
            }
            if (traitData.GetTraitStateName() == typeof(CardTraitSelfPurge).ToString())
            {
                mergedTraitDatas.Remove(foundTraitData);
                return traitData; //Self purge always on new cards
            }
        }
        
        return traitData;
    }
    
    /// <summary>
    /// Appends the localized upgrade icon once per visible upgrade; a null saveManager gives an
    /// empty list and null merged states are skipped.
    /// </summary>
    public List<string> GetMergeCardNames(SaveManager saveManager)
    {
        List<string> mergedCardNames = new List<string>();
        
        if (saveManager != null)
        {
            foreach (int mergedCardId in mergedCardStateIDs)
            {
                CardState currentMergedState = saveManager.GetMergedCardState(mergedCardId);
                if (currentMergedState != null)
                {
                    string baseName = currentMergedState.GetTitle();
                    for (int i = 0; i < currentMergedState.GetVisibleUpgradeCount(); i++)
                    {
                        baseName += "SpellMerge_UpgradeTooltipIcon".Localize();
                    }
                    mergedCardNames.Add(baseName);
                }
            }
        }

        return mergedCardNames;
    }

    /// <summary>
    /// Renders each merged card's body text and turns both highlight tags into bold.
    /// </summary>
    private List<string> GetMergeCardDescriptions(SaveManager saveManager)
    {
        List<string> mergedCardDescriptions = new List<string>();

        foreach (int mergedCardId in mergedCardStateIDs)
        {
            CardState currentMergedState = saveManager.GetMergedCardState(mergedCardId);
            currentMergedState.GenerateCardBodyText(out string body, false);
            //Rich text highlight tokens don't apply in tooltips, it only results in the text looking red in an odd way so stripping them.
            body = body.Replace("upgradeHighlight", "b");
            // Replace is case-sensitive, so the previous line does not alter this tag's name.
            body = body.Replace("tempUpgradeHighlight", "b");
            mergedCardDescriptions.Add(body);
        }

        return mergedCardDescriptions;
    }
    
    /// <summary>
    /// Called after any change that affects combined traits.
    /// </summary>
    private void SetCombinedTraitsDirty()
    {
        CombinedTraitsDirtyCount++;
    }
}
