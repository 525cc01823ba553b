/*
 * Holds every authored game-data asset in per-type lists and answers lookups against them by ID,
 * asset key or object name. Most lookups are linear scans, so their cost grows with list size.
 * Some results are cached in non-serialized fields on first use: the sorted starting covenants and
 * the logbook cards and compendium relics. Nothing resets these caches once they hold entries, so
 * they keep whatever the lists held at that time. The accessible-relic query is built on the
 * accessible-reward query, which walks the run's map-node buckets and the story reward list. Two
 * static helpers expand a set of cards or characters to everything they reference, directly or
 * indirectly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Collections;

[CreateAssetMenu(fileName = "AllGameData", menuName = "Hades/AllGameData", order = 2501)]
public sealed class AllGameData : ScriptableObject
{
    [SerializeField] private BalanceData balanceData;
    [SerializeField] private RewardDataList storyRewardList;
    [SerializeField] private ChallengeCovenantDisplayData challengeCovenantDisplayData;

    [Header("NOTE: The following lists are automatically maintained")]
    [SerializeField] private List<CardData> cardDatas = new List<CardData>();
    [SerializeField] private List<CollectableRelicData> collectableRelicDatas = new List<CollectableRelicData>();
    [SerializeField] private List<SinsData> sinsDatas = new List<SinsData>();
    [SerializeField] private List<CovenantData> covenantDatas = new List<CovenantData>();
    [SerializeField] private List<MutatorData> mutatorDatas = new List<MutatorData>();
    [SerializeField] private List<SpChallengeData> spChallengeDatas = new List<SpChallengeData>();
    [SerializeField] private List<EnhancerData> enhancerDatas = new List<EnhancerData>();
    [SerializeField] private List<RoomData> roomDatas = new List<RoomData>();
    [SerializeField] private List<CharacterData> characterDatas = new List<CharacterData>();
    [SerializeField] private List<ClassData> classDatas = new List<ClassData>();
    [SerializeField] private List<GrantableRewardData> rewardDatas = new List<GrantableRewardData>();
    [SerializeField] private List<StoryCharacterData> storyCharacterDatas = new List<StoryCharacterData>();
    [SerializeField] private List<StoryEventData> storyEventDatas = new List<StoryEventData>();
    [SerializeField] private List<MapNodeData> mapNodeDatas = new List<MapNodeData>();
    [SerializeField] private List<TrialData> trialDatas = new List<TrialData>();
    [SerializeField] private List<CardUpgradeData> cardUpgradeDatas = new List<CardUpgradeData>();
    [SerializeField] private List<ScenarioData> scenarioDatas = new List<ScenarioData>();
    [SerializeField] private List<BackgroundData> backgroundDatas = new List<BackgroundData>();

    /// <summary>
    /// Not serialized, so these caches start null for each loaded instance and are filled lazily by
    /// their getters.
    /// </summary>
    List<CardData> accessibleCardDatas;
    List<CollectableRelicData> accessibleRelicDatas;
    List<CovenantData> sortedCovenantDatas;

    public BalanceData GetBalanceData() => balanceData;

    public RewardDataList GetStoryRewardList() => storyRewardList;

    public List<CardData> GetAllCardData() => cardDatas;

    public CardData FindCardData(string id)
    {
        // Returns the first non-null card whose GetID equals id (ordinal string equality), or null
        // when none matches.
        return FindData(id, cardDatas);
    }

    public CardData FindCardDataByName(string name)
    {
        // A null or empty name returns null before the scan starts.
        if (string.IsNullOrEmpty(name))
            return null;

        for (int i = 0; i < cardDatas.Count; i++)
        {
            CardData card = cardDatas[i];
            // Matches on the asset key, not on the ID or the object name, and the comparison is
            // case-sensitive; the first match in list order wins.
            if (card != null && name.Equals(card.GetAssetKey()))
            {
                return card;
            }
        }
        return null;
    }

    public int GetNumCardDatas() => cardDatas.Count;

    /// <summary>
    /// List indexing, so an index outside 0..GetNumCardDatas()-1 throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public CardData GetCardData(int index) => cardDatas[index];

    public List<CollectableRelicData> GetAllCollectableRelicData() => collectableRelicDatas;

    public CollectableRelicData FindCollectableRelicData(string id)
    {
        return FindData(id, collectableRelicDatas);
    }

    public CollectableRelicData FindCollectableRelicDataByName(string name)
    {
        for (int i = 0; i < collectableRelicDatas.Count; i++)
        {
            CollectableRelicData card = collectableRelicDatas[i];
            if (card != null && name.Equals(card.GetAssetKey()))
            {
                return card;
            }
        }
        return null;
    }

    public List<SinsData> GetAllSinsDatas() => sinsDatas;

    public SinsData FindEnemySinsData(string id)
    {
        return FindData(id, sinsDatas);
    }

    public List<CovenantData> GetAllStartingCovenants()
    {
        // The cached list is built once and then returned as the same instance, so a caller that
        // edits it also edits the cache.
        if (sortedCovenantDatas.IsNullOrEmpty())
        {
            // Ascension covenants are left out; the rest are ordered by unlock level, and OrderBy
            // keeps list order for ties.
            var rawCovenants = covenantDatas.Where(cd => cd.IsAscension == false);
            var sortedCovenants = rawCovenants.OrderBy(cd => cd.GetUnlockLevel());

            sortedCovenantDatas = sortedCovenants.ToList();
        }
        return sortedCovenantDatas;
    }
    
    /// <summary>
    /// Collects covenants whose AscensionLevel is at most ascensionLevel, then orders them with
    /// non-ascension ones first (false sorts before true). Non-ascension ones are sorted by unlock
    /// level, ascension ones by their ascension level. Example with level 2: a non-ascension
    /// covenant at unlock 5, one at unlock 1, and ascension covenants at levels 1, 2 and 3 give
    /// unlock 1, unlock 5, asc 1, asc 2. The level-3 one is filtered out.
    /// </summary>
    public List<CovenantData> GetAllCovenantsForLevel(int ascensionLevel)
    {
        // Only an initial capacity, not a limit; the list grows past 25 if needed.
        List<CovenantData> covenants = new List<CovenantData>(25);
        foreach (CovenantData covenant in covenantDatas)
        {
            if (covenant.AscensionLevel <= ascensionLevel)
            {
                covenants.Add(covenant);
            }
        }

        if (covenants.Count > 0)
        {
            covenants = covenants.OrderBy(cd => cd.IsAscension).ThenBy(cd => cd.IsAscension ? cd.AscensionLevel : cd.GetUnlockLevel()).ToList();
        }

        return covenants;
    }

    /// <summary>
    /// Returns the first ascension covenant whose level matches exactly, or null; non-ascension
    /// covenants never match even at the same level.
    /// </summary>
    public CovenantData GetAscensionCovenantForLevel(int ascensionLevel)
    {
        foreach (var covenant in covenantDatas)
        {
            if (covenant.IsAscension && covenant.AscensionLevel == ascensionLevel)
                return covenant;
        }

        return null;
    }

    public CovenantData FindCovenantData(string id)
    {
        return FindData(id, covenantDatas);
    }

    public List<MutatorData> GetAllMutatorData()
    {
        return mutatorDatas;
    }

    public MutatorData FindMutatorData(string id)
    {
        return FindData(id, mutatorDatas);
    }

    public SpChallengeData FindSpChallengeData(string id)
    {
        return FindData(id, spChallengeDatas);
    }

    public List<EnhancerData> GetAllEnhancerData() => enhancerDatas;

    public EnhancerData FindEnhancerData(string id)
    {
        return FindData(id, enhancerDatas);
    }

    public EnhancerData FindEnhancerDataByName(string name)
    {
        for (int i = 0; i < enhancerDatas.Count; i++)
        {
            EnhancerData enhancer = enhancerDatas[i];
            if (enhancer != null && name.Equals(enhancer.GetAssetKey()))
            {
                return enhancer;
            }
        }
        return null;
    }

    public RoomData FindRoomData(string id)
    {
        return FindData(id, roomDatas);
    }

    public List<ClassData> GetAllClassDatas()
    {
        return classDatas;
    }

    public ClassData FindClassData(string id)
    {
        return FindData(id, classDatas);
    }

    public GrantableRewardData FindRewardData(string id)
    {
        return FindData(id, rewardDatas);
    }

    public GrantableRewardData FindRewardDataByName(string name)
    {
        if (string.IsNullOrEmpty(name))
            return null;

        for (int i = 0; i < rewardDatas.Count; i++)
        {
            GrantableRewardData card = rewardDatas[i];
            if (card != null && name.Equals(card.GetAssetKey()))
            {
                return card;
            }
        }
        return null;
    }

    public List<CharacterData> GetAllCharacterData() => characterDatas;

    public MapNodeData FindMapNodeData(string id)
    {
        return FindData(id, mapNodeDatas);
    }

    public StoryEventData FindStoryEventData(string id)
    {
        return FindData(id, storyEventDatas);
    }

    public StoryEventData FindStoryEventDataByName(string name)
    {
        // Compares Unity object names case-insensitively via ToLowerInvariant, so "Intro" and
        // "intro" both match; the first hit in list order is returned.
        return storyEventDatas.Find(x => x.name.ToLowerInvariant() == name.ToLowerInvariant());
    }

    public TrialData FindTrialData(string id)
    {
        return FindData(id, trialDatas);
    }

    public List<CardUpgradeData> GetAllCardUpgradeData()
    {
        return cardUpgradeDatas;
    }

    public CardUpgradeData FindCardUpgradeData(string id)
    {
        return FindData(id, cardUpgradeDatas);
    }

    public ScenarioData FindScenarioData(string id)
    {
        return FindData(id, scenarioDatas);
    }

    public ScenarioData FindScenarioDataByName(string name)
    {
        return scenarioDatas.Find(x => x.name.ToLowerInvariant() == name.ToLowerInvariant());
    }

    /// <summary>
    /// Shared ID lookup used by every Find*Data method, returning the first non-null entry whose
    /// GetID equals id, or default when none matches.
    /// </summary>
    T FindData<T>(string id, List<T> list) where T : IDataID
    {
        return list.Find(x => (x != null && x.GetID() == id));
    }

    /// <summary>
    /// True when some other non-null entry in list, compared by reference so data itself is
    /// excluded, has the same ID. A null data returns false at once.
    /// </summary>
    bool HasDataWithSameId<T>(T data, List<T> list) where T : GameData
    {
        if (data == null)
        {
            return false;
        }
        foreach (var item in list)
        {
            if (item != null && item != data && item.GetID() == data.GetID())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Each `as` cast yields null unless data's runtime type fits that list's element type, and
    /// HasDataWithSameId returns false for null. So only the lists matching data's type are
    /// scanned, and the first duplicate found returns true.
    /// </summary>
    bool HasDataWithSameID(GameData data)
    {
        string id = data.GetID();

        if (HasDataWithSameId(data as CardData, cardDatas)) return true;
        if (HasDataWithSameId(data as CollectableRelicData, collectableRelicDatas)) return true;
        if (HasDataWithSameId(data as SinsData, sinsDatas)) return true;
        if (HasDataWithSameId(data as CovenantData, covenantDatas)) return true;
        if (HasDataWithSameId(data as MutatorData, mutatorDatas)) return true;
        if (HasDataWithSameId(data as SpChallengeData, spChallengeDatas)) return true;
        if (HasDataWithSameId(data as EnhancerData, enhancerDatas)) return true;
        if (HasDataWithSameId(data as RoomData, roomDatas)) return true;
        if (HasDataWithSameId(data as CharacterData, characterDatas)) return true;
        if (HasDataWithSameId(data as ClassData, classDatas)) return true;
        if (HasDataWithSameId(data as GrantableRewardData, rewardDatas)) return true;
        if (HasDataWithSameId(data as StoryCharacterData, storyCharacterDatas)) return true;
        if (HasDataWithSameId(data as StoryEventData, storyEventDatas)) return true;
        if (HasDataWithSameId(data as MapNodeData, mapNodeDatas)) return true;
        if (HasDataWithSameId(data as TrialData, trialDatas)) return true;
        if (HasDataWithSameId(data as CardUpgradeData, cardUpgradeDatas)) return true;
        if (HasDataWithSameId(data as ScenarioData, scenarioDatas)) return true;
        if (HasDataWithSameId(data as BackgroundData, backgroundDatas)) return true;
        return false;
    }

    public Dictionary<string, StoryCharacterData> GetStoryCharacterDatasById()
    {
        // Builds a new dictionary on every call; ToDictionary throws ArgumentException if two
        // story characters share a characterId.
        return storyCharacterDatas.ToDictionary(c => c.characterId, c => c);
    }

    /// <summary>
    /// Not cached, so each call walks the run's random map-node buckets and the story reward list
    /// again.
    /// </summary>
    public HashSet<GrantableRewardData> CollectAllAccessibleRewards()
    {
        var rewards = new HashSet<GrantableRewardData>();
        var runData = balanceData.GetRunData(false);

        foreach (var nodeBucketContainer in runData.GetRandomMapNodeData())
        {
            // Each bucket container adds its possible rewards into the shared set, so a reward
            // reachable from several nodes is stored once.
            nodeBucketContainer.CollectAllPossibleRewardDatas(rewards);
        }

        if (storyRewardList?.Rewards != null)
        {
            foreach (var reward in storyRewardList.Rewards)
            {
                // Null entries in the story reward list are skipped by the null-conditional call.
                reward?.GatherAllPossibleRewards(rewards);
            }
        }

        // A gatherer may add null into the set, so it is stripped before returning.
        rewards.Remove(null);

        return rewards;
    }

    public List<CardData> CollectAllAccessibleCardDatas(AssetLoadingManager assetLoadingManager, SaveManager saveManager)
    {
        // Once filled, the cache is returned as-is. If no card passes the logbook filter, the
        // empty list is rebuilt on every call.
        if (!accessibleCardDatas.IsNullOrEmpty())
            return accessibleCardDatas;

        accessibleCardDatas = new List<CardData>();
        foreach (var card in cardDatas)
        {
            // Cards are kept in cardDatas order, filtered only by ShouldAppearInLogbook.
            if (card.ShouldAppearInLogbook())
                accessibleCardDatas.Add(card);
        }

        return accessibleCardDatas;
    }

    public List<CollectableRelicData> CollectAllAccessibleRelicDatas(SaveManager saveManager)
    {
        // Reuses the cache once it holds entries; otherwise it derives relics from every
        // accessible reward, which recomputes the full reward set.
        if (!accessibleRelicDatas.IsNullOrEmpty())
            return accessibleRelicDatas;

        var potentiallyAccessibleRelics = new HashSet<CollectableRelicData>();
        HashSet<GrantableRewardData> grantableRewards = CollectAllAccessibleRewards();

        foreach (var reward in grantableRewards)
        {
            // A single-relic reward counts only when flagged compendium-accessible. A draft reward
            // contributes every relic it can offer, with no such flag check here.
            if (reward is RelicRewardData relic)
            {
                if(relic.IsCompendiumAccesible)
                    potentiallyAccessibleRelics.Add(relic.GetRelicData() as CollectableRelicData);
            }
            else if(reward is RelicDraftRewardData relicDraft)
            {
                relicDraft.CollectAllRelics(potentiallyAccessibleRelics);
            }
        }

        potentiallyAccessibleRelics.Remove(null);
        // The list is copied from a HashSet, so its order is not defined and may differ from
        // collectableRelicDatas.
        accessibleRelicDatas = potentiallyAccessibleRelics.ToList();

        return accessibleRelicDatas;
    }

    public void AddGeneratedGrantableReward(GrantableRewardData data)
    {
        // Appends without checking for an existing ID. Reward lookups therefore return the first
        // of any duplicates.
        rewardDatas?.Add(data);        
    }

    public ChallengeCovenantDisplayData GetChallengeCovenantDisplayData()
    {
        return challengeCovenantDisplayData;
    }

    /// <summary>
    /// Expands cards in place to its transitive closure over CollectReferencedCards using a
    /// depth-first worklist. A card is pushed only when it is first added to the set, so reference
    /// cycles terminate. Example: starting from {A}, where A refers to B and B refers to C and A,
    /// the set ends as {A, B, C}.
    /// </summary>
    public static void AddCardsReferencedByCards(HashSet<CardData> cards, BalanceData balanceData)
    {
        // The stack is seeded with a snapshot of the starting set, so each starting card is
        // expanded once.
        var stack = new Stack<CardData>(cards);
        var tempList = new List<CardData>(10);
        while (stack.Count > 0)
        {
            var card = stack.Pop();

            if (card == null)
                continue;

            // The scratch list is reused for every popped card and must be cleared so earlier
            // references do not carry over.
            tempList.Clear();
            card.CollectReferencedCards(tempList, balanceData);

            // Add the referenced cards to our set of cards
            foreach (var referencedCard in tempList)
            {
                if (!cards.Contains(referencedCard))
                {
                    cards.Add(referencedCard);
                    stack.Push(referencedCard);
                }
            }
        }
    }

    /// <summary>
    /// Same worklist closure as AddCardsReferencedByCards, but over CollectReferencedCharacters and
    /// with no balance data passed in.
    /// </summary>
    public static void AddCharactersReferencedByCharacters(HashSet<CharacterData> characters)
    {
        var stack = new Stack<CharacterData>(characters);
        var tempList = new List<CharacterData>(10);
        while (stack.Count > 0)
        {
            var character = stack.Pop();

            if (character == null)
                continue;

            tempList.Clear();
            character.CollectReferencedCharacters(tempList);

            // Add the referenced characters to our set of characters
            foreach (var referencedCharacter in tempList)
            {
                // The set check keeps characters that refer to each other from being pushed again,
                // which ends the loop.
                if (!characters.Contains(referencedCharacter))
                {
                    characters.Add(referencedCharacter);
                    stack.Push(referencedCharacter);
                }
            }
        }
    }
}
