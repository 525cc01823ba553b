/*
 * Holds one player's progress across runs as a single Unity-serializable object. It stores class
 * levels and XP, covenant (ascension) levels, discovered cards, relics and champion upgrades, and
 * card mastery. It also keeps class-combination wins, win streaks grouped into level buckets,
 * tracked counters, class, feature and mastery-frame unlocks, DLC toggles and last-seen
 * timestamps. Most mutators call SetDirty, and the saving side reads dirty and then calls
 * HandleSaved to clear it. Progress events also queue ChecklistChangeData entries in an unsaved
 * list and UnlockedFeatureData entries in pendingUnlocks, which UI code drains through the
 * GetAndClear methods. Hellforged-specific progress is passed on to HellforgedMetagameSaveData.
 */
using System;
using System.Collections.Generic;
using Ink.Runtime;
using UnityEngine;
using LansaLix;
using LansaLix.Logging;

[System.Serializable]
public sealed class MetagameSaveData
{
    /// <summary>
    /// Highest covenant level a run can be started at. maxAscensionLevel may go one step past it,
    /// to 26, to record a victory at the top level, and GetMaxAscensionLevel hides that extra step
    /// unless asked.
    /// </summary>
    public const int MAX_ASCENSION_LEVEL = 25;
    
    private const int INITIAL_CLASS_LEVEL = 1;
    private const int INITIAL_CLASS_XP = 0;
    private const int INITIAL_COVENANT_LEVEL = -1;
    private const int INITIAL_ASCENSION_LEVEL = 0;
    /// <summary>
    /// Cap on the recent sharecode list. AddRecentSharecode trims anything beyond it and hands the
    /// trimmed codes to the SaveManager for deletion.
    /// </summary>
    public const int MAX_RECENT_SHARECODES = 10;
    /// <summary>
    /// Only IncrementTrackedValue applies this cap. Cheat_UnlockAllClasses writes class unlock
    /// targets without it.
    /// </summary>
    private const int MAX_TRACKED_VALUE = 99999;
    /// <summary>
    /// Returned by GetWinStreakBucketStartLevel for levels below the first bucket start, so no
    /// streak is kept for those levels.
    /// </summary>
    public const int NO_WINSTREAK_BUCKET = -1;
    /// <summary>
    /// Sentinel for "no recorded win" in the class-combination queries and the starting oldValue of
    /// a ClanComboVictory change.
    /// </summary>
    public const int NO_WINS = -1;
    private const string ALL_CLANS_ID = "all_clans";

    /// <summary>
    /// Must stay in ascending order, because GetWinStreakBucketStartLevel scans it from the end and
    /// takes the first start that is less than or equal to the level. For example, level 15 falls
    /// in bucket 10 and level 30 falls in bucket 25.
    /// </summary>
    public static readonly List<int> WINSTREAK_BUCKET_START_LEVELS = new List<int> { 1, 10, 20, 25 };

    [SerializeField]
    public int saveVersion;
    
    /// <summary>
    /// Level chosen for the next run. SetCurrentAscensionLevel clamps it to the unlocked range, but
    /// SetClassSelectState writes the incoming value unclamped.
    /// </summary>
    [SerializeField]
    private int currentAscensionLevel;
    /// <summary>
    /// Highest unlocked covenant level. IncreaseMaxAscensionLevel raises it one at a time up to
    /// MAX_ASCENSION_LEVEL + 1.
    /// </summary>
    [SerializeField]
    private int maxAscensionLevel;
    [SerializeField]
    private string lastSpChallengeId;
    [SerializeField]
    private bool hasPlayedFtueScenario;
    [SerializeField]
    public string lastSelectedClassID;
    [SerializeField]
    public string lastSelectedSubClassID;
    [SerializeField]
    public int lastSelectedMainChampionIndex;
    [SerializeField]
    public int lastSelectedSubChampionIndex;
    [SerializeField]
    public List<string> lastSelectedMutatorIDs = new List<string>();
    /// <summary>
    /// Starts with Hellforged enabled. IsDlcToggledOn still also needs the platform to report the
    /// DLC as installed.
    /// </summary>
    [SerializeField]
    public List<DLC> enabledDLCs = new List<DLC>() { DLC.Hellforged };
    [SerializeField]
    private LastStatHighlight lastStatHighlight;
    /// <summary>
    /// Stored as the string form of DateTime.UtcNow. The getter parses it back and returns
    /// DateTime.MinValue when it is missing or cannot be parsed.
    /// </summary>
    [SerializeField]
    private string dailyChallengeLastSeen;
    [SerializeField]
    private string customChallengesLastSeen;
    [SerializeField]
    private MasteryFrameType activeMasteryFrameType;

    /// <summary>
    /// This is an auto-property, so Unity does not serialize it and a freshly loaded instance
    /// starts clean. It is set by SetDirty and cleared by HandleSaved.
    /// </summary>
    public bool dirty { get; private set; }

    /// <summary>
    /// Unknown classes read as level 1 without adding an entry. Only SetLevelAndXP creates entries.
    /// </summary>
    public int GetLevel(string classID)
    {
        return GetClassXPData(classID)?.level ?? INITIAL_CLASS_LEVEL;
    }

    public int GetXP(string classID)
    {
        return GetClassXPData(classID)?.xp ?? INITIAL_CLASS_XP;
    }

    /// <summary>
    /// Creates the class entry on first use and overwrites both values as given. No range check is
    /// made against the maximum class level.
    /// </summary>
    public void SetLevelAndXP(string classID, int level, int setXP)
    {
        ClassXPData data = GetOrCreateClassXPData(classID);
        data.xp = setXP;
        data.level = level;
        SetDirty();
    }

    [SerializeField]
    private List<ClassXPData> classXP = new List<ClassXPData>();
    [SerializeField]
    private List<OneTimeMessage> oneTimeMessagesSeen = new List<OneTimeMessage>();

    /// <summary>
    /// One entry per classID, kept unique because GetOrCreateClassXPData looks for an entry before
    /// adding. The level initializer makes a new entry read as level 1 before any value is set.
    /// </summary>
    [System.Serializable]
    private sealed class ClassXPData
    {
        public string classID;
        public int xp;
        public int level = INITIAL_CLASS_LEVEL;
    }

    public bool GetHasSeenFtueScenario()
    {
        return this.hasPlayedFtueScenario;
    }

    public void SetHasSeenFtueScenario()
    {
        this.hasPlayedFtueScenario = true;
        this.SetDirty();
    }

    /// <summary>
    /// Records the class-select screen's choices so they can be restored later. The ascension level
    /// is copied without the clamp that SetCurrentAscensionLevel applies.
    /// </summary>
    public void SetClassSelectState(StartingConditions startingConditions)
    {
        this.lastSelectedClassID = startingConditions.Class;
        this.lastSelectedSubClassID = startingConditions.Subclass;
        this.lastSelectedMainChampionIndex = startingConditions.MainChampionIndex;
        this.lastSelectedSubChampionIndex = startingConditions.SubChampionIndex;
        this.currentAscensionLevel = startingConditions.AscensionLevel;
        this.lastSpChallengeId = startingConditions.SpChallengeId;
        this.lastSelectedMutatorIDs = startingConditions.Mutators;
        SetDirty();
    }

    public bool HasSeenOneTimeMessage(OneTimeMessage message)
    {
        return oneTimeMessagesSeen.Contains(message);
    }

    /// <summary>
    /// Returns true only the first time a message is marked, so callers can react just once. Repeat
    /// calls change nothing and do not dirty the save.
    /// </summary>
    public bool MarkOneTimeMessageComplete(OneTimeMessage message)
    {
        if (!oneTimeMessagesSeen.Contains(message))
        {
            Log.Verbose(LogGroups.Gameplay, "Marking OneTimeMessage " + message + " complete.");
            oneTimeMessagesSeen.Add(message);
            SetDirty();
            return true;
        }
        return false;
    }

    [SerializeField]
    private StoryChoiceRecord storyChoiceRecord = new StoryChoiceRecord();

    /// <summary>
    /// Choice tracking is handled by StoryChoiceRecord. This class only forwards the calls and
    /// marks itself dirty on writes.
    /// </summary>
    public bool GetStoryChoiceSeen(Choice choice)
    {
        return storyChoiceRecord.GetStoryChoiceSeen(choice);
    }

    public void SetStoryChoiceSeen(Choice choice)
    {
        storyChoiceRecord.SetStoryChoiceSeen(choice);
        SetDirty();
    }

    /// <summary>
    /// List.Find returns the first entry with this classID, or null. The null makes the getters
    /// fall back to the initial constants.
    /// </summary>
    private ClassXPData GetClassXPData(string classID)
    {
        return classXP.Find(c => c.classID == classID);
    }

    private ClassXPData GetOrCreateClassXPData(string classID)
    {
        ClassXPData data = GetClassXPData(classID);
        if (data == null)
        {
            data = new ClassXPData
            {
                classID = classID
            };
            classXP.Add(data);
        }
        return data;
    }

    /// <summary>
    /// One entry per (main class, subclass, champion index), holding the highest covenant level won
    /// with that setup.
    /// </summary>
    [SerializeField]
    private List<ClassCombination> wonClassCombinations = new List<ClassCombination>();
    [SerializeField]
    private List<ClassWinsData> classWins = new List<ClassWinsData>();
    [SerializeField]
    private List<TrackedValueData> trackedValues = new List<TrackedValueData>();
    [SerializeField]
    private List<WinStreak> winStreaks = new List<WinStreak>();
    /// <summary>
    /// Best streak per bucket. It is only raised, in IncrementWinStreak, while winStreaks holds the
    /// current streak that ResetWinStreak zeroes.
    /// </summary>
    [SerializeField]
    private List<WinStreak> bestWinStreaks = new List<WinStreak>();
    [SerializeField]
    private List<string> discoveredCardIDs = new List<string>();
    [SerializeField]
    private List<string> discoveredRelicIDs = new List<string>();
    [SerializeField]
    private List<string> discoveredChampionUpgradeIDs = new List<string>();
    [SerializeField]
    private List<string> recentSharecodes = new List<string>();
    /// <summary>
    /// IDs of cards that have been in a winning run, which counts as mastery. Entries use
    /// GetMasteryCardDataID, so variants that share mastery share an ID.
    /// </summary>
    [SerializeField]
    private List<string> wonCardIDs = new List<string>();
    /// <summary>
    /// Holds only classes unlocked during play. Classes that start unlocked are never added.
    /// </summary>
    [SerializeField]
    private List<string> unlockedClassIDs = new List<string>();
    [SerializeField]
    private List<string> completedSPChallenges = new List<string>();
    [SerializeField]
    private List<UnlockedFeature> unlockedFeatures = new List<UnlockedFeature>();
    /// <summary>
    /// Unlocks waiting to be shown. Entries are unique by feature, dataId and index.
    /// </summary>
    [SerializeField]
    private List<UnlockedFeatureData> pendingUnlocks = new List<UnlockedFeatureData>();
    [SerializeField]
    private RunStats lifetimeRunStats = new RunStats();
    [SerializeField]
    private DailyUnlockedMasteryCriteria dailyUnlockedMasteryCriteria = new DailyUnlockedMasteryCriteria();
    [SerializeField]
    private BattleModeUnlockedMasteryCriteria battleModeUnlockedMasteryCriteria = new BattleModeUnlockedMasteryCriteria();
    [SerializeField]
    private MaxCovenantWinUnlockedMasteryCriteria maxCovenantWinUnlockedMasteryCriteria = new MaxCovenantWinUnlockedMasteryCriteria();
    [SerializeField]
    private SpChallengesWinUnlockedMasteryCriteria spChallengesWinUnlockedMasteryCriteria = new SpChallengesWinUnlockedMasteryCriteria();
    [SerializeField]
    private HellforgedMetagameSaveData hellforgedMetagameSaveData = new HellforgedMetagameSaveData();
    /// <summary>
    /// Defaults to the two built-in frames, so they count as unlocked on a new save.
    /// </summary>
    [SerializeField]
    private List<MasteryFrameType> unlockedMasteryFrameTypes = new List<MasteryFrameType> { MasteryFrameType.None, MasteryFrameType.Default };

    /// <summary>
    /// Not marked SerializeField, so Unity does not save it. These are UI notifications for the
    /// current session only, drained by GetAndClearChecklistChanges.
    /// </summary>
    private List<ChecklistChangeData> checklistChangesToShow = new List<ChecklistChangeData>();
    /// <summary>
    /// Dispatched once per newly discovered card, including cards discovered through
    /// shared-discovery propagation.
    /// </summary>
    public Signal cardDiscoveredSignal = new Signal();
    public Signal relicDiscoveredSignal = new Signal();

    /// <summary>
    /// Key fields are classID, subclassID and championIndex, and highestAscensionLevel only grows.
    /// </summary>
    [System.Serializable]
    private sealed class ClassCombination
    {
        public string classID;
        public string subclassID;
        public int highestAscensionLevel;
        public int championIndex;
    }

    [System.Serializable]
    public sealed class ConsecutiveWinData
    {
        public string classId;
        public int streakCount;
        public int lowestAscensionLevel;
    }

    [System.Serializable]
    public sealed class ClassWinsData
    {
        public string classId;
        public int winCount;
    }

    /// <summary>
    /// For one class, masteredCards, discoveredCards and undiscoveredCards split totalCards with no
    /// overlap. divineMasteredCards is a subset that is also counted in masteredCards.
    /// </summary>
    public struct CardCollectionData
    {
        public int masteredCards;
        public int discoveredCards;
        public int undiscoveredCards;
        public int totalCards;
        public int divineMasteredCards;
    }

    /// <summary>
    /// CovenantLevel is never read from stored entries. GetTrackedValue derives it from the max
    /// ascension level.
    /// </summary>
    public enum TrackedValue
    {
        None,
        KillEnemies,
        PlaySpells,
        PlayUnits,
        StartedRuns,
        CovenantLevel
    }

    [System.Serializable]
    public sealed class TrackedValueData
    {
        public TrackedValue trackedValue;
        public int value;
    }

    public enum UnlockedFeature
    {
        None,
        Class,
        Covenant,
        CardMastery,
        SpChallenges,
        MasteryCardFrame,
        DivineMastery,
    }

    /// <summary>
    /// AddPendingUnlock treats two entries as the same only when all three fields match.
    /// </summary>
    [System.Serializable]
    public sealed class UnlockedFeatureData
    {
        public UnlockedFeature feature;
        public string dataId;
        public int index;
    }

    [System.Serializable]
    public sealed class LastStatHighlight
    {
        public StatComparisonType comparisonType;
        public StatResultType friendResultType;
    }
    
    /// <summary>
    /// For each class with an unlock condition, raises that tracked counter to at least the
    /// required value, using Mathf.Max so a higher existing count is kept. It then sets every class
    /// to the maximum level with 0 XP. The save is dirtied through SetLevelAndXP, once per class.
    /// </summary>
    public void Cheat_UnlockAllClasses(SaveManager saveManager)
    {
        hasPlayedFtueScenario = true;
        maxAscensionLevel = MAX_ASCENSION_LEVEL;

        int maxLevel = saveManager.GetBalanceData().GetMaximumClassLevel();
        foreach (ClassData classData in saveManager.GetBalanceData().GetClassDatas())
        {
            TrackedValue condition = classData.GetClassUnlockCondition();
            // None means the class has no counter-based unlock condition, so only its level is
            // set.
            if (condition != TrackedValue.None)
            {
                int targetValue = classData.GetClassUnlockParam();
                bool found = false;
                foreach (TrackedValueData trackedValue in trackedValues)
                {
                    if (trackedValue.trackedValue == condition)
                    {
                        trackedValue.value = Mathf.Max(trackedValue.value, targetValue);
                        found = true;
                        break;
                    }
                }

                // The condition had no stored counter yet, so one is created already at the target
                // value.
                if (!found)
                {
                    trackedValues.Add(new TrackedValueData
                    {
                        trackedValue = condition,
                        value = targetValue
                    });
                }
            }
            SetLevelAndXP(classData.GetID(), maxLevel, 0);
        }
    }

    /// <summary>
    /// Records a top-level victory for every ordered pair of different classes with both champion
    /// indexes. With 3 classes this is 3 × 2 pairs × 2 champions, or 12 combination records. Each
    /// record also gets a Hellforged boss defeat.
    /// </summary>
    public void Cheat_WinWithAllClassCombos(List<ClassData> allClasses)
    {
        foreach (ClassData mainClassData in allClasses)
        {
            foreach (ClassData subClassData in allClasses)
            {
                // Uses reference comparison, so a class is never paired with itself, provided each
                // class appears once in the list.
                if (mainClassData == subClassData)
                {
                    continue;
                }
                for (int mainChampionIndex = 0; mainChampionIndex < 2; mainChampionIndex++)
                {
                    TrackClassCombinationWin(mainClassData.GetID(), subClassData.GetID(), MAX_ASCENSION_LEVEL, mainChampionIndex);
                    
                    var runTrackingParameters = new HellforgedMetagameSaveData.RunTrackingParameters
                    {
                        mainClassId = mainClassData.GetID(), 
                        subClassId = subClassData.GetID(), 
                        covenantLevel = MAX_ASCENSION_LEVEL, 
                        championIndex = mainChampionIndex
                    };
                    TrackHellforgedBossDefeat(runTrackingParameters);
                }
            }
        }
    }

    /// <summary>
    /// A null cardData becomes a lookup of a null ID.
    /// </summary>
    public bool HasDiscoveredCard(CardData cardData)
    {
        return discoveredCardIDs.Contains(cardData?.GetID());
    }

    /// <summary>
    /// Records the card and then recurses into its shared-discovery cards. Because the ID is added
    /// before the recursion, a shared card that links back to this one stops at the
    /// HasDiscoveredCard guard, so cycles end. The signal fires once for each card that is new.
    /// </summary>
    public void MarkCardDiscovered(CardData cardData)
    {
        if (cardData != null && !HasDiscoveredCard(cardData))
        {
            Log.Verbose(LogGroups.Compendium, string.Concat("Discovered card: ", cardData.GetName(), " [", cardData.GetID(), "]"));
            this.discoveredCardIDs.Add(cardData.GetID());
            this.cardDiscoveredSignal.Dispatch();
            foreach (CardData sharedDiscoveryCard in cardData.GetSharedDiscoveryCards())
                this.MarkCardDiscovered(sharedDiscoveryCard);
            this.SetDirty();
        }
    }

    public bool HasDiscoveredCard(string cardID)
    {
        return discoveredCardIDs.Contains(cardID);
    }

    /// <summary>
    /// Unlike the CardData overload, this records only the given ID and does not follow
    /// shared-discovery cards.
    /// </summary>
    public void MarkCardDiscovered(string cardID)
    {
        if (!discoveredCardIDs.Contains(cardID))
        {
            Log.Verbose(LogGroups.Compendium, "Discovered card: " + cardID);
            this.discoveredCardIDs.Add(cardID);
            this.cardDiscoveredSignal.Dispatch();
            this.SetDirty();
        }
    }

    public bool HasDiscoveredRelic(RelicData relicData)
    {
        return discoveredRelicIDs.Contains(relicData?.GetID());
    }

    public void MarkRelicDiscovered(RelicData relicData)
    {
        if (relicData != null && !HasDiscoveredRelic(relicData))
        {
            Log.Verbose(LogGroups.Compendium, "Discovered blessing: " + relicData.GetName() + " [" + relicData.GetID() + "]");
            discoveredRelicIDs.Add(relicData.GetID());
            relicDiscoveredSignal.Dispatch();
            SetDirty();
        }
    }

    public bool HasDiscoveredChampionUpgrade(CardUpgradeData upgradeData)
    {
        return discoveredChampionUpgradeIDs.Contains(upgradeData?.GetID());
    }
    
    public void MarkChampionUpgradeDiscovered(CardUpgradeData upgradeData)
    {
        if (upgradeData != null && !HasDiscoveredChampionUpgrade(upgradeData))
        {
            Log.Verbose(LogGroups.Compendium, "Discovered champion upgrade: " + upgradeData.GetUpgradeTitleKey() + " [" + upgradeData.GetID() + "]");
            discoveredChampionUpgradeIDs.Add(upgradeData.GetID());
            this.SetDirty();
        }
    }

    /// <summary>
    /// Returns the stored list itself. Changes made through it skip the cap and SetDirty.
    /// </summary>
    public List<string> GetRecentSharecodes()
    {
        return recentSharecodes;
    }

    /// <summary>
    /// Moves the code to the front and removes any earlier copy, so codes stay unique and newest
    /// comes first. The tail beyond the cap is then trimmed. For example, with 10 codes stored, a
    /// new code makes 11 and the last one is removed and queued for deletion. Re-adding an existing
    /// code keeps the count the same and sends an empty deletion list.
    /// </summary>
    public void AddRecentSharecode(string sharecode, SaveManager saveManager)
    {
        recentSharecodes.Remove(sharecode);
        recentSharecodes.Insert(0, sharecode);

        List<string> sharecodesToEnqueueForDeletion = new List<string>();
        if (recentSharecodes.Count > MAX_RECENT_SHARECODES)
        {
            for (int i = recentSharecodes.Count - 1; i >= MAX_RECENT_SHARECODES; i--)
            {
                sharecodesToEnqueueForDeletion.Add(recentSharecodes[i]);
                recentSharecodes.RemoveAt(i);
            }
        }

        saveManager.StartCreatingAndDeletingShareSaveFiles(sharecode, sharecodesToEnqueueForDeletion);
        SetDirty();
    }

    /// <summary>
    /// With the stored value at 26 after a top-level victory, this returns 25 by default and 26
    /// when includePostMaxLevelVictory is true.
    /// </summary>
    public int GetMaxAscensionLevel(bool includePostMaxLevelVictory = false)
    {
        int maxPossibleLevel = includePostMaxLevelVictory ? (MAX_ASCENSION_LEVEL + 1) : MAX_ASCENSION_LEVEL;
        return Math.Min(maxAscensionLevel, maxPossibleLevel);
    }

    public int GetCurrentAscensionLevel()
    {
        return currentAscensionLevel;
    }

    public string GetSpChallengeId()
    {
        return lastSpChallengeId;
    }

    public void SetSpChallengeId(string spChallengeId)
    {
        lastSpChallengeId = spChallengeId;
        SetDirty();
    }

    /// <summary>
    /// Raises the max by one, up to 26. When it actually rises, the current level moves to the new
    /// max, clamped to 25, and a CovenantRank change is queued with the raw old and new values. For
    /// example, 24→25 sets current to 25; 25→26 leaves current at 25 and queues 25→26; at 26
    /// nothing happens.
    /// </summary>
    public void IncreaseMaxAscensionLevel()
    {
        int oldMaxLevel = maxAscensionLevel;
        maxAscensionLevel = Mathf.Min(maxAscensionLevel + 1, MAX_ASCENSION_LEVEL + 1);
        if (maxAscensionLevel > oldMaxLevel)
        {
            currentAscensionLevel = GetMaxAscensionLevel();
            
            ChecklistChangeData data = new ChecklistChangeData
            {
                feature = ChecklistFeature.CovenantRank,
                oldValue = oldMaxLevel,
                newValue = maxAscensionLevel,
            };
            checklistChangesToShow.Add(data);
            
            SetDirty();
        }
    }

    /// <summary>
    /// The upper bound is the raw stored max, which can be 26 after a top-level victory.
    /// </summary>
    public void SetCurrentAscensionLevel(int level)
    {
        currentAscensionLevel = Mathf.Clamp(level, 0, maxAscensionLevel);
        SetDirty();
    }


    /// <summary>
    /// The divine and normal mastery checks run separately, so one win can produce both
    /// notifications and both pending unlocks. Checklist counts only move for cards that count
    /// toward mastery. The pending unlock is queued whenever tracking reports a new mastery.
    /// </summary>
    public void TrackCardWin(CardState card, bool divineWin, AllGameData allGameData)
    {
        string cardId = card.GetMasteryCardDataID();
        CardData storedCardData = allGameData.FindCardData(cardId);
        
        if (divineWin && hellforgedMetagameSaveData.TryTrackDivineMastery(card, allGameData))
        {
            if (storedCardData != null && storedCardData.ShouldCountTowardsMastery())
            {
                IncrementNewlyMasteredCardsCount(card.GetLinkedClassID(), storedCardData.GetRequiredDLC(), ChecklistFeature.CardsDivineMastered, allGameData.GetAllCardData());
            }

            AddPendingUnlock(UnlockedFeature.DivineMastery, cardId);
        }
        
        if (TryTrackCardMastery(card, allGameData))
        {
            if (storedCardData != null && storedCardData.ShouldCountTowardsMastery())
            {
                IncrementNewlyMasteredCardsCount(card.GetLinkedClassID(), storedCardData.GetRequiredDLC(), ChecklistFeature.CardsMastered, allGameData.GetAllCardData());
            }
            
            AddPendingUnlock(UnlockedFeature.CardMastery, cardId);
        }
    }

    /// <summary>
    /// Returns true only when the card's mastery ID is new. Its shared mastery variants are added
    /// at the same time, skipping ones already present. If the shared list is null, only a warning
    /// is logged and the card itself is still recorded.
    /// </summary>
    public bool TryTrackCardMastery(CardState card, AllGameData allGameData)
    {
        string cardId = card.GetMasteryCardDataID();
        if (!wonCardIDs.Contains(cardId))
        {
            wonCardIDs.Add(cardId);
            if (card.GetSharedMasteryCards() != null)
            {
                foreach (CardData sharedAcsension1Variant in card.GetSharedMasteryCards())
                {
                    if (!wonCardIDs.Contains(sharedAcsension1Variant.GetMasteryCardDataID()))
                    {
                        wonCardIDs.Add(sharedAcsension1Variant.GetMasteryCardDataID());
                    }
                }
            }
            else
            {
                Log.Warning(LogGroups.Save,
                    "Trying to TrackCardWin for a card where GetSharedMasteryCards() is null. This probably means it has not had its CardData loaded.");
            }

            SetDirty();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Merges changes into one notification per feature and class. If one is already queued, its
    /// newValue is bumped. Otherwise the current count is computed, already including the
    /// just-mastered card, and oldValue is set to one less. For example, 12 mastered gives 11→12,
    /// and a second mastery in the same batch makes it 11→13. The DLC is taken from the first card
    /// only.
    /// </summary>
    private void IncrementNewlyMasteredCardsCount(string classId, DLC dlc, ChecklistFeature masteryFeature, List<CardData> allCards)
    {
        foreach (ChecklistChangeData data in checklistChangesToShow)
        {
            bool classMatches = data.mainClassId == classId;
            if (data.feature == masteryFeature && classMatches)
            {
                data.newValue++;
                return;
            }
        }

        var collectionData = GetClassCardCollectionData(classId, allCards);
        int masteredCards = masteryFeature == ChecklistFeature.CardsDivineMastered
            ? collectionData.divineMasteredCards
            : collectionData.masteredCards;

        var newData = new ChecklistChangeData
        {
            feature = masteryFeature,
            mainClassId = classId,
            oldValue = masteredCards - 1,
            newValue = masteredCards,
            dlc = dlc
        };
        
        checklistChangesToShow.Add(newData);
    }

    public CardUI.MasteryType GetMastery(CardState card)
    {
        return GetMastery(card.GetMasteryCardDataID());
    }

    public CardUI.MasteryType GetMastery(CardData card)
    {
        return GetMastery(card.GetMasteryCardDataID());
    }

    /// <summary>
    /// Divine mastery takes priority. The Hellforged record is checked before wonCardIDs, so a card
    /// in both lists reports DivineMastered.
    /// </summary>
    private CardUI.MasteryType GetMastery(string cardDataId)
    {
        if (hellforgedMetagameSaveData != null && hellforgedMetagameSaveData.HasWonRunWithCard(cardDataId))
        {
            return CardUI.MasteryType.DivineMastered;
        }

        if (!HasWonRunWithCard(cardDataId))
        {
            return CardUI.MasteryType.None;
        }

        return CardUI.MasteryType.Mastered;
    }

    private bool HasWonRunWithCard(string cardDataID)
    {
        return wonCardIDs.Contains(cardDataID);
    }

    public bool HasCompletedSpChallenge(string id)
    {
        return completedSPChallenges.Contains(id);
    }

    public bool HasCompletedSpChallengeWithDivineVictory(string id)
    {
        return hellforgedMetagameSaveData != null && hellforgedMetagameSaveData.HasSpChallengeBossDefeat(id);
    }

    /// <summary>
    /// Returns a fraction from 0 to 1 that includes divine-mastered cards, such as 30 of 120 giving
    /// 0.25. A class with no counted cards returns 0 instead of dividing by zero.
    /// </summary>
    public float GetClassCardWinPercentage(string classId, List<CardData> allCards)
    {
        CardCollectionData data = GetClassCardCollectionData(classId, allCards);
        if (data.totalCards <= 0) return 0;
        return (float)data.masteredCards / data.totalCards;
    }

    /// <summary>
    /// Skips null and archived cards and cards that do not count toward mastery. A null dlcFilter
    /// counts every DLC. Each remaining card of the class goes into exactly one of mastered,
    /// discovered or undiscovered.
    /// </summary>
    public CardCollectionData GetClassCardCollectionData(string classId, List<CardData> allCards, DLC? dlcFilter = null)
    {
        CardCollectionData data = new CardCollectionData();
        foreach (CardData cardData in allCards)
        {
            if (cardData == null || cardData.IsArchived)
                continue;
            
            string linkedClass = cardData.GetLinkedClassID();
            
            bool validCardData = cardData.ShouldCountTowardsMastery();
            bool validClassId = linkedClass == classId;
            // Compares against the nullable filter, which only matters when it has a value, since
            // a null filter already passes through the first condition.
            bool validDlc = !dlcFilter.HasValue || cardData.GetRequiredDLC() == dlcFilter;

            if (validCardData && validClassId && validDlc)
            {
                data.totalCards++;
                CardUI.MasteryType mastery = GetMastery(cardData);
                if (mastery != CardUI.MasteryType.None)
                {
                    data.masteredCards++;
                }
                else if (HasDiscoveredCard(cardData))
                {
                    data.discoveredCards++;
                }
                else
                {
                    data.undiscoveredCards++;
                }

                if (mastery == CardUI.MasteryType.DivineMastered)
                {
                    data.divineMasteredCards++;
                }
            }
        }

        return data;
    }

    /// <summary>
    /// Always counts the main-class win and the combination. A single-player challenge win is
    /// recorded as a completed challenge and does not extend a win streak; only runs without a
    /// challenge ID do.
    /// </summary>
    public void TrackClassVictory(string mainClassId, string subClassId, int ascensionLevel, int mainChampionIndex, string spChallengeId)
    {
        TrackMainClassWin(mainClassId);
        TrackClassCombinationWin(mainClassId, subClassId, ascensionLevel, mainChampionIndex);

        if (!string.IsNullOrEmpty(spChallengeId))
        {
            TrackSpChallengeWin(spChallengeId);
        }
        else
        {
            IncrementWinStreak(ascensionLevel);
        }
    }
    
    /// <summary>
    /// The Hellforged tracker may return no change to show. The save is dirtied either way.
    /// </summary>
    public void TrackHellforgedBossDefeat(HellforgedMetagameSaveData.RunTrackingParameters runTrackingParameters)
    {
        if (hellforgedMetagameSaveData == null) return;
        
        ChecklistChangeData change = hellforgedMetagameSaveData.TrackHellforgedBossDefeated(runTrackingParameters);
        if (change != null)
        {
            checklistChangesToShow.Add(change);
        }
        
        SetDirty();
    }

    public HellforgedMetagameSaveData GetHellforgedMetagameSaveData() => hellforgedMetagameSaveData;

    public bool IsDlcToggledOn(DLC dlc)
    {
        if (dlc == DLC.None) return true;
        // None (base game) is always on. Any other add-on needs to be both installed and enabled by the
        // player.
        return AppManager.PlatformServices.IsDlcInstalled(dlc) && enabledDLCs.Contains(dlc);
    }

    /// <summary>
    /// Empty IDs and already completed challenges are ignored, so the list holds each challenge
    /// once.
    /// </summary>
    private void TrackSpChallengeWin(string id)
    {
        if (string.IsNullOrEmpty(id) || completedSPChallenges.Contains(id))
            return;

        completedSPChallenges.Add(id);
        SetDirty();
    }

    /// <summary>
    /// The notification is prepared first, with the champion index in its level field. Whether it
    /// is shown is judged against the best level for the class pair across all champions, but it is
    /// queued only when this exact champion's record is new or improved. For example, with champion
    /// 0 at 10, a champion-1 win at 8 adds a record with no notification.
    /// </summary>
    private void TrackClassCombinationWin(string mainClassId, string subClassId, int ascensionLevel, int mainChampionIndex)
    {
        ChecklistChangeData changeData = new ChecklistChangeData
        {
            feature = ChecklistFeature.ClanComboVictory,
            mainClassId = mainClassId,
            subClassId = subClassId,
            oldValue = NO_WINS,
            newValue = ascensionLevel,
            level = mainChampionIndex
        };
        
        int oldValue = GetClassCombinationWinAscensionLevel(mainClassId, subClassId);
        // A win at or above the top level always qualifies for showing, even if it only equals the
        // pair's previous best.
        bool showChange = ascensionLevel > oldValue || ascensionLevel >= MAX_ASCENSION_LEVEL;
        
        foreach (ClassCombination combination in wonClassCombinations)
        {
            if (combination.classID == mainClassId && combination.subclassID == subClassId && combination.championIndex == mainChampionIndex)
            {
                if (ascensionLevel > combination.highestAscensionLevel)
                {
                    if (showChange)
                    {
                        changeData.oldValue = combination.highestAscensionLevel;
                        checklistChangesToShow.Add(changeData);    
                    }
                    combination.highestAscensionLevel = ascensionLevel;
                }
                return;
            }
        }

        wonClassCombinations.Add(new ClassCombination
        {
            classID = mainClassId,
            subclassID = subClassId,
            highestAscensionLevel = ascensionLevel,
            championIndex = mainChampionIndex
        });
        
        if (showChange)
        {
            checklistChangesToShow.Add(changeData);    
        }
        
        SetDirty();
    }

    /// <summary>
    /// Exact-match lookup including champion index. It returns NO_WINS when that setup has never
    /// won.
    /// </summary>
    public int GetClassCombinationWinAscensionLevel(string mainClassId, string subClassId, int mainChampionIndex)
    {
        foreach (ClassCombination combination in wonClassCombinations)
        {
            if (combination.classID == mainClassId && combination.subclassID == subClassId && combination.championIndex == mainChampionIndex)
            {
                return combination.highestAscensionLevel;
            }
        }

        return NO_WINS;
    }

    /// <summary>
    /// Best level for the pair across every champion index, or NO_WINS if neither has won.
    /// </summary>
    public int GetClassCombinationWinAscensionLevel(string mainClassId, string subClassId)
    {
        int result = NO_WINS;
        foreach (ClassCombination combination in wonClassCombinations)
        {
            if (combination.classID == mainClassId && combination.subclassID == subClassId && combination.highestAscensionLevel > result)
            {
                result = combination.highestAscensionLevel;
            }
        }

        return result;
    }

    /// <summary>
    /// Creates the counter on the first win, so GetMainClassWins returns 0 for classes with no
    /// entry.
    /// </summary>
    private void TrackMainClassWin(string classId)
    {
        ClassWinsData winData = classWins.Find(d => d.classId == classId);
        if (winData == null)
        {
            winData = new ClassWinsData
            {
                classId = classId
            };
            classWins.Add(winData);
        }

        winData.winCount++;
        SetDirty();
    }

    public int GetMainClassWins(string classId)
    {
        ClassWinsData winData = classWins.Find(d => d.classId == classId);
        return winData?.winCount ?? 0;
    }

    /// <summary>
    /// Creates the current bucket's streak on first use and increments it. The best streak is
    /// updated, a BestWinStreak change queued and the save dirtied only when the current streak
    /// passes the best. Levels below the first bucket start, such as 0, are not tracked.
    /// </summary>
    public void IncrementWinStreak(int ascensionLevel)
    {
        WinStreak winStreak = GetCurrentWinStreakForLevel(ascensionLevel, true);
        if (winStreak != null)
        {
            winStreak.length++;
            WinStreak bestWinStreak = GetWinStreakForLevel(bestWinStreaks, ascensionLevel, true);
            if (bestWinStreak != null && winStreak.length > bestWinStreak.length)
            {
                int oldBestWinStreak = bestWinStreak.length;
                bestWinStreak.length = winStreak.length;
                checklistChangesToShow.Add(new ChecklistChangeData
                {
                    feature = ChecklistFeature.BestWinStreak, 
                    level = bestWinStreak.bucketStartLevel, 
                    oldValue =  oldBestWinStreak, 
                    newValue = bestWinStreak.length
                });
                SetDirty();
            }
        }
    }

    /// <summary>
    /// Does not create a streak, so resetting a bucket that was never used does nothing.
    /// </summary>
    public void ResetWinStreak(int ascensionLevel)
    {
        WinStreak winStreak = GetCurrentWinStreakForLevel(ascensionLevel);
        if (winStreak != null)
        {
            winStreak.length = 0;
            SetDirty();
        }
    }

    public List<WinStreak> GetBestWinStreaks()
    {
        return bestWinStreaks;
    }

    public WinStreak GetCurrentWinStreakForLevel(int ascensionLevel, bool createIfMissing = false)
    {
        return GetWinStreakForLevel(winStreaks, ascensionLevel, createIfMissing);
    }

    public WinStreak GetBestWinStreakForLevel(int ascensionLevel, bool createIfMissing = false)
    {
        return GetWinStreakForLevel(bestWinStreaks, ascensionLevel, createIfMissing);
    }

    /// <summary>
    /// Linear search by bucket start. When createIfMissing is true, a new streak with the default
    /// length is appended to the given list.
    /// </summary>
    private static WinStreak GetWinStreakForLevel(List<WinStreak> list, int ascensionLevel, bool createIfMissing = false)
    {
        int bucketLevel = GetWinStreakBucketStartLevel(ascensionLevel);
        if (bucketLevel == NO_WINSTREAK_BUCKET)
            return null;

        foreach (WinStreak winStreak in list)
        {
            if (winStreak.bucketStartLevel == bucketLevel)
            {
                return winStreak;
            }
        }

        if (createIfMissing)
        {
            WinStreak winStreak = new WinStreak { bucketStartLevel = bucketLevel };
            list.Add(winStreak);
            return winStreak;    
        }

        return null;
    }
    
    /// <summary>
    /// For example, level 22 gives 20, 25 and above give 25, and 0 gives NO_WINSTREAK_BUCKET.
    /// </summary>
    private static int GetWinStreakBucketStartLevel(int level)
    {
        for (int i = WINSTREAK_BUCKET_START_LEVELS.Count - 1; i >= 0; i--)
        {
            if (level >= WINSTREAK_BUCKET_START_LEVELS[i])
            {
                return WINSTREAK_BUCKET_START_LEVELS[i];
            }
        }
        return NO_WINSTREAK_BUCKET;
    }

    /// <summary>
    /// Run types that do not allow XP gain leave counters untouched. The first increment creates
    /// the entry at 1.
    /// </summary>
    public void IncrementTrackedValue(RunType runType, TrackedValue value)
    {
        if (!RunTypeUtil.AllowXPGain(runType))
        {
            return;
        }

        foreach (TrackedValueData trackedValue in trackedValues)
        {
            if (trackedValue.trackedValue == value)
            {
                // Saturates at 99999. Updating an existing entry marks dirty as well.
                trackedValue.value = Mathf.Min(trackedValue.value + 1, MAX_TRACKED_VALUE);
                SetDirty();
                return;
            }
        }

        trackedValues.Add(new TrackedValueData
        {
            trackedValue = value,
            value = 1
        });
        
        SetDirty();
    }

    /// <summary>
    /// CovenantLevel comes from GetMaxAscensionLevel, so it never exceeds 25. Other values read 0
    /// until first incremented.
    /// </summary>
    public int GetTrackedValue(TrackedValue value)
    {
        if (value == TrackedValue.CovenantLevel)
        {
            return GetMaxAscensionLevel();
        }

        foreach (TrackedValueData trackedValue in trackedValues)
        {
            if (trackedValue.trackedValue == value)
            {
                return trackedValue.value;
            }
        }

        return 0;
    }

    /// <summary>
    /// A class that needs a DLC that is not installed is locked even if it was unlocked before.
    /// Otherwise it needs to start unlocked or have been unlocked during play.
    /// </summary>
    public bool GetClassUnlocked(ClassData classData, SaveManager saveManager)
    {
        if (!saveManager.IsDlcInstalled(classData.GetRequiredDlc()))
        {
            return false;
        }
        
        return classData.GetStartsUnlocked() || unlockedClassIDs.Contains(classData.GetID());
    }
    
    /// <summary>
    /// Returns true only when the class is newly recorded. Starting-unlocked classes return false
    /// and are never stored.
    /// </summary>
    public bool UnlockClass(ClassData classData)
    {
        if (!classData.GetStartsUnlocked() && !unlockedClassIDs.Contains(classData.GetID()))
        {
            unlockedClassIDs.Add(classData.GetID());
            SetDirty();
            return true;
        }

        return false;
    }
    
    /// <summary>
    /// Does nothing and leaves the save clean when the DLC is already in the requested state.
    /// </summary>
    public void SetDLCEnabled(DLC dlc, bool enable)
    {
        bool contains = enabledDLCs.Contains(dlc);
        if (enable != contains)
        {
            if (enable)
            {
                enabledDLCs.Add(dlc);
            }
            else
            {
                enabledDLCs.Remove(dlc);
            }
            SetDirty();
        }
    }

    public bool IsFeatureUnlocked(UnlockedFeature feature)
    {
        return unlockedFeatures.Contains(feature);
    }

    public bool UnlockFeature(UnlockedFeature feature)
    {
        if (!unlockedFeatures.Contains(feature))
        {
            unlockedFeatures.Add(feature);
            SetDirty();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Duplicates are matched on feature, ID and index together, so the same card can be queued
    /// once for CardMastery and once for DivineMastery.
    /// </summary>
    public void AddPendingUnlock(UnlockedFeature feature, string id = null, int index = 0)
    {
        foreach(UnlockedFeatureData data in pendingUnlocks)
        {
            if (data.feature == feature && data.dataId == id && data.index == index)
            {
                return;
            }
        }
        
        pendingUnlocks.Add(new UnlockedFeatureData
        {
            feature = feature,
            dataId = id,
            index = index
        });
    }

    public bool HasPendingUnlocks()
    {
        return pendingUnlocks.IsNullOrEmpty() == false;
    }
    
    /// <summary>
    /// Pulls unlock data from the pending unlocks list, clearing it. Use on consuming side to
    /// get the unlock data and ensure it gets consumed.
    /// </summary>
    /// <returns>The list of unlocks, or an empty list if none exist.</returns>
    public List<UnlockedFeatureData> GetAndClearPendingUnlocks()
    {
        // The copy is taken before clearing, so the returned list keeps the entries while the
        // stored list is emptied.
        List<UnlockedFeatureData> result = new List<UnlockedFeatureData>(pendingUnlocks);
        pendingUnlocks.Clear();
        return result;
    }

    /// <summary>
    /// No deduplication here, unlike the merging done in IncrementNewlyMasteredCardsCount.
    /// </summary>
    public void AddChecklistChange(ChecklistChangeData data)
    {
        checklistChangesToShow.Add(data);
    }
    
    public void ClearChecklistChanges()
    {
        checklistChangesToShow.Clear();
    }

    public bool HasChecklistChangesToShow()
    {
        return !checklistChangesToShow.IsNullOrEmpty();
    }

    /// <summary>
    /// Copy and then clear, so each queued change is handed out only once.
    /// </summary>
    public List<ChecklistChangeData> GetAndClearChecklistChanges()
    {
        List<ChecklistChangeData> result = new List<ChecklistChangeData>(checklistChangesToShow);
        checklistChangesToShow.Clear();
        return result;
    }

    /// <summary>
    /// The lifetime stats are the baseline, and the current run's stats decide which entries are
    /// new or changed.
    /// </summary>
    public List<RunStat> GetRunStatsThatAreNewOrChanging(RunStats currentRunStats)
    {
        return currentRunStats.GetStatsThatAreNewOrChanging(lifetimeRunStats);
    }

    /// <summary>
    /// Writes each given stat into the lifetime record by stat type and subtype, then dirties once
    /// for the whole batch.
    /// </summary>
    public void UpdateRunStats(List<RunStat> newRunStats)
    {
        foreach (RunStat newRunStat in newRunStats)
        {
            lifetimeRunStats.SetRunStatValue(newRunStat.GetStatType(), newRunStat.GetValue(), newRunStat.GetSubType());
        }
        
        SetDirty();
    }

    public List<IStatComparisonResult> GetStatsForComparison(RunStats currentRunStats)
    {
        return currentRunStats.GetStatsForComparison(lifetimeRunStats);
    }

    public void DedupeRunStats()
    {
        lifetimeRunStats.Dedupe();
    }

    public RunStats GetLifetimeRunStats()
    {
        return lifetimeRunStats;
    }

    public LastStatHighlight GetLastStatHighlight()
    {
        return lastStatHighlight;
    }

    public void SetLastStatHighlight(LastStatHighlight statHighlight)
    {
        lastStatHighlight = statHighlight;
        SetDirty();
    }

    /// <summary>
    /// Missing or unparseable text yields DateTime.MinValue, so a fresh save treats every challenge
    /// as unseen.
    /// </summary>
    public DateTime GetDailyChallengeLastSeen()
    {
        if (!DateTime.TryParse(dailyChallengeLastSeen, out DateTime lastSeen))
        {
            return DateTime.MinValue;
        }

        return lastSeen;
    }

    /// <summary>
    /// Saves the time as text, which GetDailyChallengeLastSeen later parses back.
    /// </summary>
    public void SetDailyChallengeLastSeen()
    {
        dailyChallengeLastSeen = DateTime.UtcNow.ToString();
        SetDirty();
    }

    public DateTime GetCustomChallengesLastSeen()
    {
        if (!DateTime.TryParse(customChallengesLastSeen, out DateTime lastSeen))
        {
            return DateTime.MinValue;
        }

        return lastSeen;
    }

    public void SetCustomChallengesLastSeen()
    {
        customChallengesLastSeen = DateTime.UtcNow.ToString();
        SetDirty();
    }

    /// <summary>
    /// Only the daily criteria use the challenge start time, and the others get default(DateTime).
    /// Single-player challenge criteria are checked against the completed list. The three
    /// Hellforged criteria are updated only when Hellforged data exists, and the save is dirtied
    /// even if nothing changed.
    /// </summary>
    public void UpdateUnlockedMasteryCriteria(RunAggregateData runAggregateData, DateTime challengeStartTime)
    {
        dailyUnlockedMasteryCriteria.UpdateStatus(runAggregateData, challengeStartTime);
        battleModeUnlockedMasteryCriteria.UpdateStatus(runAggregateData, default);
        maxCovenantWinUnlockedMasteryCriteria.UpdateStatus(runAggregateData, default);
        spChallengesWinUnlockedMasteryCriteria.CheckCompletedSpChallenges(completedSPChallenges);

        var hfData = GetHellforgedMetagameSaveData();
        if (hfData != null)
        {
            hfData.allClassesDefeatHellforgedBossUnlockedMasteryCriteria.UpdateHellforgedStatus(hellforgedMetagameSaveData);
            hfData.allExpertChallengesDefeatHellforgedBossUnlockedMasteryCriteria.UpdateHellforgedStatus(hellforgedMetagameSaveData);
            hfData.allCov25ClassCombosDefeatHellforgedBossUnlockedMasteryCriteria.UpdateHellforgedStatus(hellforgedMetagameSaveData);
        }

        SetDirty();
    }

    /// <summary>
    /// Maps each unlockable frame to its criteria. Frames not listed here, such as None and
    /// Default, return null, and the Hellforged frames return null when there is no Hellforged
    /// data.
    /// </summary>
    public IUnlockedMasteryCriteria GetCriteriaForMasteryFrameType(MasteryFrameType frameType)
    {
        var hfMetagameData = GetHellforgedMetagameSaveData();

        switch (frameType)
        {
            case MasteryFrameType.PyreRoom:
                return dailyUnlockedMasteryCriteria;
            case MasteryFrameType.Crystal:
                return battleModeUnlockedMasteryCriteria;
            case MasteryFrameType.Angels:
                return maxCovenantWinUnlockedMasteryCriteria;
            case MasteryFrameType.Stone:
                return spChallengesWinUnlockedMasteryCriteria;
            case MasteryFrameType.Wurmkin:
                return hfMetagameData?.allClassesDefeatHellforgedBossUnlockedMasteryCriteria;
            case MasteryFrameType.StainedGlass:
                return hfMetagameData?.allExpertChallengesDefeatHellforgedBossUnlockedMasteryCriteria;
            case MasteryFrameType.Remnant:
                return hfMetagameData?.allCov25ClassCombosDefeatHellforgedBossUnlockedMasteryCriteria;
        }

        return null;
    }

    /// <summary>
    /// Dirties the save only when the daily criteria report they cleared a broken streak.
    /// </summary>
    public void CheckDailyUnlockedMasteryCriteriaStreak()
    {
        if (dailyUnlockedMasteryCriteria.ClearBrokenStreak())
        {
            SetDirty();
        }
    }

    public bool HasUnlockedMasteryFrameType(MasteryFrameType masteryType)
    {
        return unlockedMasteryFrameTypes.Contains(masteryType);
    }
    
    /// <summary>
    /// Adds the frame at most once, but dirties the save even when it was already unlocked.
    /// </summary>
    public void UnlockMasteryFrameType(MasteryFrameType masteryType)
    {
        if (!unlockedMasteryFrameTypes.Contains(masteryType))
        {
            unlockedMasteryFrameTypes.Add(masteryType);
        }
        SetDirty();
    }

    public MasteryFrameType GetActiveMasteryFrameType()
    {
        return activeMasteryFrameType;
    }

    public void SetActiveMasteryFrameType(MasteryFrameType masteryType)
    {
        activeMasteryFrameType = masteryType;
        SetDirty();
    }

    private void SetDirty()
    {
        dirty = true;
    }

    public void HandleSaved()
    {
        dirty = false;
    }
}
