/*
 * Decides whether a card may receive an upgrade by checking type, subtypes, status effects,
 * traits, effects, card pools, size, cost and target mode. FilterCard runs every check and ANDs
 * the results into one flag. Spawner and non-spawner cards branch to separate status and size
 * checks. One generic helper handles every required/excluded list pair, using plain equality or a
 * stack-count comparer. MergeFilters builds a fresh mask from several masks: lists are unioned, Or
 * operators win, target modes are ORed, and single-value fields keep the first non-default value
 * they meet.
 */
using System;
using System.Collections.Generic;
using LansaLix.Logging;
using UnityEngine;

/// <summary>
/// A mask of filters determining which cards we can apply card upgrades to
/// E.g. we may only allow it to be applied to all cards of type Monster that affect Burning
/// As another example, we may only allow it to be applied to all spells in PyreSpells pool
/// To have no filter for any specific value - you need to leave it at default.
/// </summary>
public sealed class CardUpgradeMaskData : ScriptableObject
{
    /// <summary>
    /// Reports whether an item counts as present in a list, so one helper can use plain Contains or
    /// compare status stacks.
    /// </summary>
    private delegate bool ContentComparer<T>(T item, List<T> list);
    
    /// <summary>
    /// And asks every item to satisfy the test, Or asks at least one; the helper defines what
    /// "item" means for required and excluded lists.
    /// </summary>
    private enum CompareOperator
    {
        And,
        Or
    }
    
    /// <summary>
    /// The defaults mean "no filter" here, and they are also the values ResolveMerge treats as
    /// unset, so changing one changes both filtering and merging.
    /// </summary>
    private const CardType DefaultCardType = CardType.Invalid;
    private const int DefaultMinCost = 0;
    private const int DefaultMaxCost = 99;
    private const bool DefaultXCost = false;
    private const bool DefaultBranded = false;
    private const bool DefaultNonAttackingMonsters = false;

    [SerializeField] 
    private CardType cardType = DefaultCardType;

    [SerializeField] 
    private bool excludeNonAttackingMonsters = DefaultNonAttackingMonsters;

    /// <summary>
    /// This list only works when cardType is Monster; with any other type, including the default,
    /// FilterCard logs an error and rejects every card.
    /// </summary>
    [SerializeField] 
    private List<string> requiredSubtypes = new List<string>();

    [SerializeField] 
    [Tooltip("Operator determines if we require all or at least one")]
    private CompareOperator requiredSubtypesOperator = CompareOperator.And;

    [SerializeField] 
    private List<string> excludedSubtypes = new List<string>();

    [SerializeField] 
    [Tooltip("Operator determines if we require all or at least one")]
    private CompareOperator excludedSubtypesOperator = CompareOperator.And;

    [SerializeField] 
    private List<StatusEffectStackData> requiredStatusEffects = new List<StatusEffectStackData>();
    
    [SerializeField] 
    [Tooltip("Operator determines if we require all or at least one")]
    private CompareOperator requiredStatusEffectsOperator = CompareOperator.And;

    [SerializeField] 
    private List<StatusEffectStackData> excludedStatusEffects = new List<StatusEffectStackData>();

    [SerializeField] 
    [Tooltip("Operator determines if we require all or at least one")]
    private CompareOperator excludedStatusEffectsOperator = CompareOperator.And;

    [SerializeField] 
    private List<string> requiredCardTraits = new List<string>();

    [SerializeField] 
    [Tooltip("Operator determines if we require all or at least one")]
    private CompareOperator requiredCardTraitsOperator = CompareOperator.And;

    [SerializeField] 
    private List<string> excludedCardTraits = new List<string>();

    [SerializeField] 
    [Tooltip("Operator determines if we require all or at least one")]
    private CompareOperator excludedCardTraitsOperator = CompareOperator.And;

    [SerializeField] 
    private List<string> requiredCardEffects = new List<string>();

    [SerializeField] 
    [Tooltip("Operator determines if we require all or at least one")]
    private CompareOperator requiredCardEffectsOperator = CompareOperator.And;

    [SerializeField] 
    private List<string> excludedCardEffects = new List<string>();

    [SerializeField] 
    [Tooltip("Operator determines if we require all or at least one")]
    private CompareOperator excludedCardEffectsOperator = CompareOperator.And;

    /// <summary>
    /// Every non-empty pool in this list must contain the card, so with two non-empty pools the
    /// card must be in both; empty pools are skipped.
    /// </summary>
    [SerializeField] 
    [Tooltip("If there are any cards in this pool, then only the cards in this pool will be allowed")]
    private List<CardPool> allowedCardPools = new List<CardPool>();

    [SerializeField] 
    [Tooltip("No cards in this pool will be allowed")]
    private List<CardPool> disallowedCardPools = new List<CardPool>();

    /// <summary>
    /// Every listed size must equal the card's size, so listing two different sizes means no card
    /// can pass.
    /// </summary>
    [SerializeField] 
    private List<int> requiredSizes = new List<int>();

    [SerializeField] 
    private List<int> excludedSizes = new List<int>();

    /// <summary>
    /// Both bounds are inclusive and are compared against the card's cost without traits; cards
    /// with an X cost skip this check.
    /// </summary>
    [SerializeField] 
    private Vector2 costRange = new Vector2(DefaultMinCost, DefaultMaxCost);

    [SerializeField] 
    private bool requireXCost = DefaultXCost;

    [SerializeField] 
    private bool excludeXCost = DefaultXCost;

    [SerializeField, EnumFlag]
    private CardTargetMode cardTargetMode;


    /// <summary>
    /// Exposed through GetUpgradeDisabledReason; the filtering code does not read it.
    /// </summary>
    [SerializeField]
    [Tooltip("This is the reason why a card is filtered away from having this upgrade applied to it")]
    private CardState.UpgradeDisabledReason upgradeDisabledReason;

    /// <summary>
    /// Only applies when the card passed to FilterCard is a CardState, because only that type
    /// carries applied upgrades.
    /// </summary>
    [SerializeField]
    private bool excludeIfUnitSynthesized;
    
    public string GetName() { return name; }

    public CardState.UpgradeDisabledReason GetUpgradeDisabledReason() { return upgradeDisabledReason; }

    public bool GetExcludeIfUnitSynthesized() { return excludeIfUnitSynthesized; }

    /// <summary>
    /// Changes this instance's list in place; on a loaded asset this affects every later FilterCard
    /// call that uses it.
    /// </summary>
    public void AddDisallowedCardPool(CardPool cardPool)
    {
        disallowedCardPools.Add(cardPool);
    }

    // PUBLIC FUNCTIONS

    public bool FilterCard<T>(T card, RelicManager relicManager) where T : ICardDataAccessible
    {
        // Each check ANDs into this flag and nothing returns early, so every check still runs
        // after one has failed.
        bool passesFilter = true;

        if (cardType != DefaultCardType)
        {
            passesFilter &= cardType == card.GetCardType();
        }

        // CardUpgradeMaskData.requiredSubtypes should only really matter if requiring subtypes for a monster card type

        if (requiredSubtypes.Count > 0 && cardType != CardType.Monster)
        {
            // The Monster check does not depend on the card being filtered, so a mask set up this
            // way rejects every card.
            Log.Error(LogGroups.Tools,
                "CardUpgradeMaskData has required subtypes defined but cardType is not a Monster");
            passesFilter = false;
        }

        foreach (CardPool cardPool in allowedCardPools)
        {
            if (cardPool.GetNumCards() > 0)
            {
                passesFilter &= cardPool.Contains(card.GetID());
            }
        }

        foreach (CardPool cardPool in disallowedCardPools)
        {
            passesFilter &= !cardPool.Contains(card.GetID());
        }

        // Spawner cards check the spawned character's subtypes, statuses and size. Other cards
        // only check status effects listed in their effect parameters.
        if (card.IsSpawnerCard())
        {
            passesFilter &= FilterSpawnerCard(card, relicManager);
        }
        else
        {
            passesFilter &= FilterNonSpawnerCard(card);
        }
        
        
        // Traits are matched by their state name against the string lists set in the inspector.
        var traitIDs = new List<string>();
        foreach (CardTraitData cardTrait in card.GetTraits())
        {
            traitIDs.Add(cardTrait.GetTraitStateName());
        }
            
        passesFilter &= FilterRequiredExcludedContent(in traitIDs, requiredCardTraitsOperator, in requiredCardTraits, excludedCardTraitsOperator, in excludedCardTraits, ComparerDefaultMatch);
        
        var cost = card.GetCostWithoutTraits();
        var isXCost = card.IsConsumeRemainingEnergyCostType();
        // When the flag is off this ANDs the flag with itself, which changes nothing; when it is
        // on, the X-cost result is ANDed in. The next line works the same way for exclusion.
        passesFilter &= requireXCost ? isXCost : passesFilter;
        passesFilter &= excludeXCost ? !isXCost : passesFilter;
        // For example, an X-cost card still passes a cost range of 0 to 2, whatever number its
        // cost returns.
        if (!isXCost)
        {
            passesFilter &= cost >= costRange.x && cost <= costRange.y;
        }

        // Any other ICardDataAccessible implementation skips the synthesis check.
        var cardState = card as CardState;
        if (cardState != null && excludeIfUnitSynthesized)
        {
            bool hasUnitSynthesisUpgrade = false;
            foreach (var cardUpgrade in cardState.GetCardStateModifiers().GetCardUpgrades())
            {
                if (cardUpgrade.IsUnitSynthesisUpgrade())
                {
                    hasUnitSynthesisUpgrade = true;
                }
            }
            passesFilter &= !hasUnitSynthesisUpgrade;
        }

        if (cardTargetMode != CardTargetMode.All)
        {
            // The card's mode must be one of the flags set here; All means no restriction.
            passesFilter &= cardTargetMode.HasFlag(card.GetCardTargetMode());
        }

        var effectIDs = new List<string>();
        foreach (CardEffectData cardEffect in card.GetEffects())
        {
            effectIDs.Add(cardEffect.GetEffectStateName());
        }
        // Only effects fired by OnCast count toward the effect filter, together with
        // the card's own direct effects.
        foreach (CardTriggerEffectData cardTriggerEffect in card.GetCardTriggers())
        {
            if (cardTriggerEffect.GetTrigger() != CardTriggerType.OnCast)
            {
                continue;
            }
            foreach (CardEffectData cardEffect in cardTriggerEffect.GetCardEffects())
            {
                effectIDs.Add(cardEffect.GetEffectStateName());
            }
        }
            
        passesFilter &= FilterRequiredExcludedContent(in effectIDs, requiredCardEffectsOperator, in requiredCardEffects, excludedCardEffectsOperator, in excludedCardEffects, ComparerDefaultMatch);

        return passesFilter;
    }

    /// <summary>
    /// The non-attacking check only runs when the mask's own cardType is Monster, not when the card
    /// is a monster.
    /// </summary>
    private bool FilterSpawnerCard<T>(T card, RelicManager relicManager) where T : ICardDataAccessible
    {
        bool passesFilter = true;

        if (cardType == CardType.Monster && excludeNonAttackingMonsters)
        {
            passesFilter &= card.GetSpawnCharacterData().GetCanAttack();
        }

        // construct filter requirements first

        var subtypeIDs = new List<string>();
        foreach (SubtypeData subtypeData in card.GetSpawnCharacterData().GetSubtypes())
        {
            subtypeIDs.Add(subtypeData.Key);
        }
        
        // These are the card's own status stacks and use the stack-count comparer.
        var statusEffects = card.GetStatusEffects();
        
        // When the Omega Companion relic has been acquired we need to make this function ignore the terms set by RequireSubtypes and ExcludeSubtypes since Omega Prime effectively gives all monster cards all of those subtypes.
        if (relicManager == null || relicManager.GetRelicEffect<RelicEffectMonstersAreAllSubtypes>() == null)
        {
            // A null relic manager counts as not having the relic, so the subtype filter still
            // applies.
            passesFilter &= FilterRequiredExcludedContent(in subtypeIDs, requiredSubtypesOperator, in requiredSubtypes, excludedSubtypesOperator, in excludedSubtypes, ComparerDefaultMatch);
        }
        
        passesFilter &= FilterRequiredExcludedContent(in statusEffects, requiredStatusEffectsOperator, in requiredStatusEffects, excludedStatusEffectsOperator, in excludedStatusEffects, ComparerStatusEffectMatch);
        
        // this means, for example, that you can filter out small monsters without requiring medium ones too
        var size = card.GetSize(false);
        // For example, required [2] with excluded [1] accepts only size 2, while excluded [1]
        // alone accepts every size except 1.
        if (requiredSizes.Count > 0)
        {
            foreach (var requiredSize in requiredSizes)
            {
                passesFilter &= size == requiredSize;
            }
        }

        if (excludedSizes.Count > 0)
        {
            foreach (var excludeSize in excludedSizes)
            {
                passesFilter &= !(size == excludeSize);
            }
        }

        return passesFilter;
    }

    /// <summary>
    /// Each effect is filtered on its own and the results are ANDed. If required statuses are set,
    /// an effect with no statuses makes the card fail; a card with no effects passes.
    /// </summary>
    private bool FilterNonSpawnerCard<T>(T card) where T : ICardDataAccessible
    {
        // reimplemented generic filter for non-spawner cards
        // e.g. Egg Sack is a spell with no spawns, but when its played, will spawn a monster with status effects
        //      we want the magic mirror to be able to detect those status effects too
        //
        //      effectively removes the cardType from the statusEffect filter as well
        

        bool passesFilter = true;
        
        foreach (CardEffectData cardEffect in card.GetEffects())
        {
            // The parameter stacks are copied into a new List because the helper takes List
            // arguments.
            var statusEffects = new List<StatusEffectStackData>(cardEffect.GetParamStatusEffectStackData());
            
            passesFilter &= FilterRequiredExcludedContent(in statusEffects, requiredStatusEffectsOperator, in requiredStatusEffects, excludedStatusEffectsOperator, in excludedStatusEffects, ComparerStatusEffectMatch);
        }

        return passesFilter;
    }
    
    /// <summary>
    /// Shared by every required/excluded pair; the excluded list is tested against the source items
    /// first, then the required list against the source.
    /// </summary>
    private static bool FilterRequiredExcludedContent<T>(in List<T> sourceList, CompareOperator requiredOperator, in List<T> requiredList, CompareOperator excludedOperator, in List<T> excludedList, ContentComparer<T> contentComparer)
    {
        // With both lists empty the source is never looked at, which is how an unset filter
        // passes.
        if ((requiredList?.Count > 0 ? 1 : 0) == 0 && (excludedList?.Count > 0 ? 1 : 0) == 0)
        {
            return true;
        }

        // An empty source passes only when nothing is required, whatever the excluded list holds.
        if (sourceList?.Count <= 0)
        {
            return requiredList?.Count <= 0;
        }

        bool passesFilter = true;

        if (excludedList?.Count > 0)
        {
            // And: no source item may be in the excluded list. Or: at least one source item must
            // be outside it. For source [A,B] and excluded [A], And fails and Or passes.
            switch (excludedOperator)
            {
                case CompareOperator.And:
                    foreach (T item in sourceList)
                    {
                        passesFilter &= !contentComparer(item, excludedList);
                    }
                    break;
                case CompareOperator.Or:

                    bool excludeOrPass = false;
                    foreach (T item in sourceList)
                    {
                        excludeOrPass |= !contentComparer(item, excludedList);
                    }

                    passesFilter &= excludeOrPass;
                            
                    break;
            }
        }

        if (requiredList?.Count > 0)
        {
            // And: every required item must be found in the source. Or: one found item is enough.
            // For required [A,C] and source [A,B], And fails and Or passes.
            switch (requiredOperator)
            {
                case CompareOperator.And:
                    foreach (T item in requiredList)
                    {
                        passesFilter &= contentComparer(item, sourceList);
                    }
                    break;
                case CompareOperator.Or:

                    bool requiredOrPass = false;
                    foreach (T item in requiredList)
                    {
                        requiredOrPass |= contentComparer(item, sourceList);
                    }

                    passesFilter &= requiredOrPass;
                            
                    break;
            }
        }

        return passesFilter;
    }

    private static bool ComparerDefaultMatch<T>(T item, List<T> list)
    {
        return list.Contains(item);
    }

    /// <summary>
    /// Matches when the ids are equal and the first argument has at least as many stacks. In the
    /// required check the first argument is the required entry and the list is the card's, so a
    /// required count of 2 matches a card count of 1 or 2 but not 3.
    /// </summary>
    private static bool ComparerStatusEffectMatch(StatusEffectStackData item, List<StatusEffectStackData> list)
    {
        string itemID = item.statusId;
        int itemStacks = item.count;
        foreach (var listedItem in list)
        {
            string listedID = listedItem.statusId;
            int listedStacks = listedItem.count;
            if (itemID == listedID && itemStacks >= listedStacks)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Scalar fields keep the first non-default value in list order. For example, minimum costs of
    /// 1 then 2 merge to 1. upgradeDisabledReason and excludeIfUnitSynthesized are not merged, so
    /// the result keeps their defaults.
    /// </summary>
    public static CardUpgradeMaskData MergeFilters(List<CardUpgradeMaskData> filters)
    {
        // A new runtime instance starts from the field initializers, so every filter setting
        // begins at its "no filter" value.
        var newInstance = CreateInstance<CardUpgradeMaskData>();
        foreach (CardUpgradeMaskData filter in filters)
        {
            ResolveMerge(ref newInstance.cardType, filter.cardType, DefaultCardType);
            ResolveMerge(ref newInstance.excludeNonAttackingMonsters, filter.excludeNonAttackingMonsters, DefaultNonAttackingMonsters);

            MergeOperator(ref newInstance.requiredSubtypesOperator, filter.requiredSubtypesOperator);
            MergeLists(ref newInstance.requiredSubtypes, filter.requiredSubtypes);
            
            MergeOperator(ref newInstance.excludedSubtypesOperator, filter.excludedSubtypesOperator);
            MergeLists(ref newInstance.excludedSubtypes, filter.excludedSubtypes);
            
            MergeOperator(ref newInstance.requiredStatusEffectsOperator, filter.requiredStatusEffectsOperator);
            MergeLists(ref newInstance.requiredStatusEffects, filter.requiredStatusEffects);
            
            MergeOperator(ref newInstance.excludedStatusEffectsOperator, filter.excludedStatusEffectsOperator);
            MergeLists(ref newInstance.excludedStatusEffects, filter.excludedStatusEffects);

            MergeOperator(ref newInstance.requiredCardTraitsOperator, filter.requiredCardTraitsOperator);
            MergeLists(ref newInstance.requiredCardTraits, filter.requiredCardTraits);
            
            MergeOperator(ref newInstance.excludedCardTraitsOperator, filter.excludedCardTraitsOperator);
            MergeLists(ref newInstance.excludedCardTraits, filter.excludedCardTraits);

            MergeOperator(ref newInstance.requiredCardEffectsOperator, filter.requiredCardEffectsOperator);
            MergeLists(ref newInstance.requiredCardEffects, filter.requiredCardEffects);
            
            MergeOperator(ref newInstance.excludedCardEffectsOperator, filter.excludedCardEffectsOperator);
            MergeLists(ref newInstance.excludedCardEffects, filter.excludedCardEffects);

            MergeLists(ref newInstance.allowedCardPools, filter.allowedCardPools);
            MergeLists(ref newInstance.disallowedCardPools, filter.disallowedCardPools);

            MergeLists(ref newInstance.requiredSizes, filter.requiredSizes);
            MergeLists(ref newInstance.excludedSizes, filter.excludedSizes);

            // Vector2 is a struct, so its components are merged on a copy that is then assigned
            // back.
            Vector2 cr = newInstance.costRange;
            ResolveMerge(ref cr.x, filter.costRange.x, DefaultMinCost);
            ResolveMerge(ref cr.y, filter.costRange.y, DefaultMaxCost);
            newInstance.costRange = cr;

            ResolveMerge(ref newInstance.requireXCost, filter.requireXCost, DefaultXCost);
            ResolveMerge(ref newInstance.excludeXCost, filter.excludeXCost, DefaultXCost);

            // ORing the flags widens the set of target modes the merged mask accepts.
            newInstance.cardTargetMode |= filter.cardTargetMode;
        }
        
        return newInstance;
    }

    /// <summary>
    /// Once any merged mask uses Or for a list, the result keeps Or for that list.
    /// </summary>
    private static void MergeOperator(ref CompareOperator newOperator, CompareOperator oldOperator)
    {
        if (oldOperator == CompareOperator.Or)
        {
            newOperator = CompareOperator.Or;
        }
    }

    /// <summary>
    /// Appends the items of list2 that list1 does not already hold, keeping order; Contains uses
    /// Equals to find duplicates.
    /// </summary>
    private static void MergeLists<T>(ref List<T> list1, in List<T> list2)
    {
        foreach (T t in list2)
        {
            if (!list1.Contains(t))
            {
                list1.Add(t);
            }
        }
    }
    
    /// <summary>
    /// Takes the incoming value only while the current one is still the default. An incoming
    /// default leaves the field as it is.
    /// </summary>
    private static void ResolveMerge(ref bool newFilter, in bool oldFilter, bool defaultFilter)
    {
        newFilter = (newFilter == defaultFilter) ? oldFilter : newFilter;
    }

    private static void ResolveMerge(ref int newFilter, in int oldFilter, int defaultFilter)
    {
        newFilter = (newFilter == defaultFilter) ? oldFilter : newFilter;
    }

    private static void ResolveMerge(ref float newFilter, in float oldFilter, float defaultFilter)
    {
        newFilter = (newFilter == defaultFilter) ? oldFilter : newFilter;
    }

    private static void ResolveMerge(ref CardType newFilter, in CardType oldFilter, CardType defaultFilter)
    {
        newFilter = (newFilter == defaultFilter) ? oldFilter : newFilter;
    }
}
