/*
 * Narrows a pool of unlockable, rarity-bearing game data to the choices a reward may draw from,
 * and turns one shuffled choice into a saved grantable reward. GenerateGrantableReward packs this
 * asset's serialized class and rarity filters into a RandomChoiceData and asks an IRewardPool for
 * filtered choices. The static GetFilteredChoices takes a RandomChoiceParameters bundle: the
 * source list, that choice data, an optional reduction hook and which rarity ticket table to use.
 * It drops nulls and excluded IDs, applies the hook, then the class filter and a rarity draw,
 * returning null as soon as any stage leaves nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Malee;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

public abstract class PoolRewardData : RewardData
{
    /// <summary>
    /// Value 7, every class flag set; it is the serialized default and the fallback when no choice
    /// data is given.
    /// </summary>
    public const GrantableClass AllGrantableClasses = GrantableClass.Generic | GrantableClass.Main | GrantableClass.Sub;
    public const GrantableRarity AllGrantableRarities = GrantableRarity.Common | GrantableRarity.Uncommon | GrantableRarity.Rare;
    
    [Header("Pool Reward Data")]
    [SerializeField]
    private bool ignoreClassFilter;
    [SerializeField, EnumFlag]
    private PoolRewardData.GrantableClass classFilter = AllGrantableClasses;
    [SerializeField, EnumFlag]
    private PoolRewardData.GrantableRarity rarityFilter = AllGrantableRarities;

    #region Static Helpers
    
    /// <summary>
    /// Maps each set flag to its CollectableRarity in Common, Uncommon, Rare order; for example
    /// Common|Rare (value 5) gives [Common, Rare], and no flags give an empty list, which later
    /// filters out every item.
    /// </summary>
    public static List<CollectableRarity> GrantableToCollectableRarities(GrantableRarity grantableRarity)
    {
        List<CollectableRarity> collectableRarities = new();
        if (grantableRarity.HasFlag(GrantableRarity.Common))
        {
            collectableRarities.Add(CollectableRarity.Common);
        }
        if (grantableRarity.HasFlag(GrantableRarity.Uncommon))
        {
            collectableRarities.Add(CollectableRarity.Uncommon);
        }
        if (grantableRarity.HasFlag(GrantableRarity.Rare))
        {
            collectableRarities.Add(CollectableRarity.Rare);
        }
        return collectableRarities;
    }

    public static List<T> GetFilteredChoices<T>(RandomChoiceParameters<T> parameters) where T : GameData, IUnlockableData, IHasRarity
    {
        ReorderableArray<T> list = parameters.list;
        RandomChoiceData randomChoiceData = parameters.randomChoiceData;
        ReductionDelegate<T> initialReduction = parameters.initialReduction;
        RarityTicketType rarityTicketType = parameters.rarityTicketType;
        // CheckForQueryError counts the query, so each check runs the deferred query built so far;
        // null or empty ends the method with null.
        if (CheckForQueryError(list)) return null;
        // Without choice data there is no save manager, so the class filter and the rarity draw
        // are both skipped and only nulls and the reduction hook apply.
        RandomChoiceData.Default(out SaveManager saveManager, out bool ignoreClassFilter, out GrantableClass classFilter, out List<CollectableRarity> rarityFilter, out List<string> excludedList);
        if (randomChoiceData != null) randomChoiceData.Extract(out saveManager, out ignoreClassFilter, out classFilter, out rarityFilter, out excludedList);
        
        IEnumerable<T> query = list.Where(item => item != null);
        if (CheckForQueryError(query)) return null;
        query = query.Where(item => !excludedList.Contains(item.GetID()));
        if (CheckForQueryError(query)) return null;

        // The hook sees every non-excluded item before class and rarity filtering and may receive
        // a null save manager.
        if (initialReduction != null)
        {
            query = initialReduction(query, saveManager);
            if (CheckForQueryError(query)) return null;
        }
        if (saveManager != null)
        {
            query = query.Where(item => CheckLinkedClass(item, saveManager, classFilter, ignoreClassFilter));
            if (CheckForQueryError(query)) return null;
        }
        // With a save manager and at least two allowed rarities, one rarity is drawn from the
        // balance ticket table and the pool narrowed to it; otherwise items are simply kept if
        // their rarity is in the filter.
        if (saveManager != null && rarityFilter.Count > 1)
        {
            // derive floor
            CollectableRarity rarityFloor = CollectableRarity.Rare;
            // The floor is the smallest CollectableRarity value in the filter, searching down from
            // Rare; it feeds SelectCardRarity and the fallback below.
            foreach (CollectableRarity rarity in rarityFilter)
            {
                if (rarity < rarityFloor) rarityFloor = rarity;
            }

            bool pass = false;
            List<RarityTicket> rarityTicketValues = GetRarityTicketValues(saveManager, rarityTicketType);
            // Up to 20 draws; a draw is accepted only if its rarity is allowed and some remaining
            // item has it, and then the query is replaced by that single-rarity subset.
            for (int i = 0; i < 20; i++)
            {
                CollectableRarity rarity = DraftRewardData.SelectCardRarity(rarityTicketValues, rarityFloor);
                if (rarityFilter.Contains(rarity))
                {
                    // test
                    foreach (T item in query)
                    {
                        if (CheckSingularRarity(item, rarity))
                        {
                            pass = true;
                            break;
                        }
                    }
                    if (pass)
                    {
                        query = query.Where(item => CheckSingularRarity(item, rarity));
                        break;
                    }
                }
            }
            // After 20 failed draws, fall back to floor-rarity items; if there are none, use the
            // snapshot taken before that filter, which holds the class-filtered items of any
            // rarity.
            if (!pass)
            {
                List<T> checkpoint = query.ToList();
                query = query.Where(item => CheckSingularRarity(item, rarityFloor));
                if (CheckForQueryError(query))
                {
                    query = checkpoint.Where(item => item);
                }
            }
        }
        else
        {
            query = query.Where(item => CheckMultipleRarities(item, rarityFilter));
        }
        if (CheckForQueryError(query)) return null;

        return query.ToList();
    }

    /// <summary>
    /// An unlisted ticket type yields an empty list, which is still passed to SelectCardRarity.
    /// </summary>
    private static List<RarityTicket> GetRarityTicketValues(SaveManager saveManager, RarityTicketType type)
    {
        BalanceData balanceData = saveManager.GetBalanceData();
        switch (type)
        {
            case RarityTicketType.Card: return balanceData.GetCardRarityTicketValues();
            case RarityTicketType.Enhancer: return balanceData.GetEnhancerRarityTicketValues();
            case RarityTicketType.Relic: return balanceData.GetRelicRarityTicketValues();
        }
        return new List<RarityTicket>();
    }

    /// <summary>
    /// Returns true to stop filtering: null is logged as an error, while an empty set stops without
    /// logging.
    /// </summary>
    private static bool CheckForQueryError(IEnumerable<GameData> query)
    {
        if (query == null)
        {
            Log.Error(LogGroups.Gameplay, $"Set used for reward pool filtering is null.");
            return true;
        }
        if (query.Count() == 0)
        {
            // This is allowed to be empty
            return true;
        }
        return false;
    }

    /// <summary>
    /// A class-linked item passes when Main is set and the main class has the same ID with a
    /// starting level at or above the item's unlock level, likewise for Sub, or else when
    /// ignoreClassFilter is set; e.g. unlock level 3 fails the main check at main level 2. Items
    /// with no linked class pass only with Generic, whatever ignoreClassFilter says.
    /// </summary>
    private static bool CheckLinkedClass(IUnlockableData data, SaveManager saveManager, GrantableClass classFilter, bool ignoreClassFilter)
    {
        ClassData linkedClass = data.GetLinkedClass();
        int unlockLevel = data.GetUnlockLevel();
        if (linkedClass != null)
        {
            if (classFilter.HasFlag(GrantableClass.Main))
            {
                ClassData mainClass = saveManager.GetMainClass();
                int mainClassLevel = saveManager.GetStartingConditionsMainClassLevel();
                if (mainClass.GetID() == linkedClass.GetID() && mainClassLevel >= unlockLevel) return true;
            }
            if (classFilter.HasFlag(GrantableClass.Sub))
            {
                ClassData subClass = saveManager.GetSubClass();
                int subClassLevel = saveManager.GetStartingConditionsSubClassLevel();
                if (subClass.GetID() == linkedClass.GetID() && subClassLevel >= unlockLevel) return true;
            }
            if (ignoreClassFilter)
            {
                return true;
            }
        }
        else
        {
            // generic
            if (classFilter.HasFlag(GrantableClass.Generic)) return true;
        }
        return false;
    }

    private static bool CheckSingularRarity(IHasRarity data, CollectableRarity rarity)
    {
        return data.GetRarity() == rarity;
    }

    private static bool CheckMultipleRarities(IHasRarity data, List<CollectableRarity> rarityFilter)
    {
        // A null filter rejects every item instead of throwing.
        return rarityFilter?.Contains(data.GetRarity()) ?? false;
    }
    #endregion


    [Flags]
    public enum GrantableClass
    {
        Generic = 1 << 0,
        Main = 1 << 1,
        Sub = 1 << 2
    }

    [Flags]
    public enum GrantableRarity
    {
        Common = 1 << 0,
        Uncommon = 1 << 1,
        Rare = 1 << 2
    }

    public interface IRewardPool<T> where T : GameData, IUnlockableData, IHasRarity
    {
        List<T> GetFilteredChoices(RandomChoiceData randomChoiceData = null);
        List<T> GetAllChoices();
    }

    public sealed class RandomChoiceParameters<T> where T : GameData, IUnlockableData, IHasRarity
    {
        public ReorderableArray<T> list;
        public RandomChoiceData randomChoiceData;
        public ReductionDelegate<T> initialReduction;
        public RarityTicketType rarityTicketType;
    }
    
    public class RandomChoiceData
    {
        public SaveManager saveManager;
        
        public bool ignoreClassFilter;
        public GrantableClass classFilter;
        public GrantableRarity rarityFilter;
        /// <summary>
        /// Set only on the retry in GenerateGrantableReward; Extract does not pass it on, so it is
        /// read from this object by the pool.
        /// </summary>
        public bool ignoreFtuePool;
        public ICollection<string> excludedIds;

        /// <summary>
        /// The rarity flags become a list and excludedIds is copied into a new list, so later
        /// filtering never touches the caller's collection.
        /// </summary>
        public void Extract(out SaveManager saveManager, out bool ignoreClassFilter, out GrantableClass classFilter, out List<CollectableRarity> rarityFilter, out List<string> excludedIds)
        {
            saveManager = this.saveManager;
            
            ignoreClassFilter = this.ignoreClassFilter;
            classFilter = this.classFilter;
            rarityFilter = GrantableToCollectableRarities(this.rarityFilter);
            excludedIds = new List<string>(this.excludedIds);
        }

        public static void Default(out SaveManager saveManager, out bool ignoreClassFilter, out GrantableClass classFilter, out List<CollectableRarity> rarityFilter, out List<string> excludedList)
        {
            saveManager = null;
            ignoreClassFilter = false;
            classFilter = AllGrantableClasses;
            rarityFilter = GrantableToCollectableRarities(AllGrantableRarities);
            excludedList = new();
        }
    }

    public enum RarityTicketType
    {
        Card,
        Enhancer,
        Relic
    }

    public delegate IEnumerable<T> ReductionDelegate<T>(IEnumerable<T> listQuery, SaveManager saveManager) where T : GameData, IUnlockableData, IHasRarity;

    protected void GenerateGrantableReward<TBaseData, TRewardData>(IRewardPool<TBaseData> pool, ICollection<GrantableRewardData> rewardsList,
        SaveManager saveManager, ICollection<string> excludedIds = null) 
        where TBaseData : GameData, IUnlockableData, IHasRarity where TRewardData : GrantableRewardData, IGrantableDataFromFileLoadable
    {
        // A null excludedIds becomes an empty list because Extract copies it.
        RandomChoiceData randomChoiceData = new RandomChoiceData()
        {
            saveManager = saveManager,
            ignoreClassFilter = ignoreClassFilter,
            classFilter = classFilter,
            rarityFilter = rarityFilter,
            excludedIds = excludedIds ?? new List<string>()
        };
        
        List<TBaseData> filteredList = pool.GetFilteredChoices(randomChoiceData);
        // A null or empty first result triggers one retry with ignoreFtuePool set; a second
        // failure logs an error and adds nothing.
        if (filteredList.IsNullOrEmpty())
        {
            LansaLix.Logging.Log.Warning(LogGroups.Save, $"Ran out of filtered choices in pool for: {typeof(TRewardData)}.  Trying again ignoring the FTUE pool.");
            randomChoiceData.ignoreFtuePool = true;
            filteredList = pool.GetFilteredChoices(randomChoiceData);
        }
        if (filteredList.IsNullOrEmpty())
        {
            LansaLix.Logging.Log.Error(LogGroups.Save, $"Could not generate any filtered choices in pool for: {typeof(TRewardData)}");
            return;
        }
        
        // Shuffling with the Rewards RNG stream and taking index 0 picks one choice at random from
        // that stream.
        filteredList.Shuffle(RngId.Rewards);

        TBaseData randomData = filteredList[0];
        // Each reward is a new ScriptableObject instance, registered with the save manager before
        // it is added, so saveManager must not be null here.
        TRewardData generatedReward = ScriptableObject.CreateInstance<TRewardData>();
        generatedReward.SetSaveManager(saveManager);
        generatedReward.SetDataFromPool(randomData, _rewardSprite);
        generatedReward.ShowRewardAnimationInEvent = ShowRewardAnimationInEvent;
        generatedReward.CanBeSkippedOverride = _showCancelOverride;
        generatedReward.ForceContentUnlocked = ignoreClassFilter;
        saveManager.SaveGeneratedGrantableReward(generatedReward);
        rewardsList.Add(generatedReward);
    }

    /// <summary>
    /// Matches by pool data ID; false for a null or empty list, null data, or data with a null ID.
    /// </summary>
    private bool RewardsListContainsGameData(ref ICollection<GrantableRewardData> rewardsList, GrantableRewardData gameData)
    {
        if (rewardsList == null || rewardsList.Count == 0 || gameData == null || gameData.GetPoolDataID() == null)
            return false;
        foreach (GrantableRewardData rewardData in rewardsList)
        {
            if (rewardData.GetPoolDataID() == gameData.GetPoolDataID())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// One reward per unfiltered pool entry, with no save manager, filters, shuffle or saving.
    /// </summary>
    protected void GenerateAllPossibleRewards<TBaseData, TRewardData>(IRewardPool<TBaseData> pool, ICollection<GrantableRewardData> rewardsList)
        where TBaseData : GameData, IUnlockableData, IHasRarity where TRewardData : GrantableRewardData
    {
        List<TBaseData> filteredList = pool.GetAllChoices();

        foreach (TBaseData randomData in filteredList)
        {
            TRewardData generatedReward = ScriptableObject.CreateInstance<TRewardData>();
            generatedReward.SetDataFromPool(randomData, _rewardSprite);
            rewardsList.Add(generatedReward);
        }
    }
}
