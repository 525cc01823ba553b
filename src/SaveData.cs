/*
 * Keeps the state of one run as Unity-serialized fields: deck, blessings, pregenerated and
 * grantable rewards, merchant goods, story and followup events, tower HP, gold, per-node trial and
 * boss choices, and run stats. Most getters hand back the live lists, so a caller that edits a
 * returned list edits the save itself. Game-sequence changes and tower HP reaching zero push HP
 * and gold checkpoints. RecordBattleComplete reads the last two HP checkpoints to measure damage.
 * Scoring and victory checks then read the completed battle records. After deserialization,
 * LoadStoryEventsFromFile and LoadMerchantGoodsFromFile drop entries whose data can no longer be
 * resolved.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using LansaLix;
using LansaLix.Logging;

public sealed class SaveData : BaseSaveData
{
    /// <summary>
    /// Stage the run is in. SetGameSequence uses it to decide when to record HP and gold
    /// checkpoints.
    /// </summary>
    public enum GameSequence
    {
        Initial,
        InBattle,
        BattlePostCombatRewards,
        DestinationReached,
        GameOver,
        //Click next/up/accept button actions start here.
        LeavingBattle,
        BattleIntro,
        TransitioningIntoSection,
    }

    public enum RelicReserveType
    {
        Normal,
        Trial,
        Mutator,
        Event
    }

    /// <summary>
    /// Pairs a blessing with the run distance at which it was granted, so GetRelicBattleCount can
    /// count the distance travelled since then.
    /// </summary>
    [Serializable]
    public class RelicStateRecord
    {
        public RelicState relicState;
        public int distanceGranted;

        public RelicStateRecord(RelicState relicState, int distanceGranted)
        {
            this.relicState = relicState;
            this.distanceGranted = distanceGranted;
        }
    }

    /// <summary>
    /// Relic reward chosen in advance for a reward giver at a location. fromReroll separates
    /// rerolled offers from the first roll.
    /// </summary>
    [Serializable]
    public class PregeneratedRelicReward
    {
        public PregeneratedRewardID id;
        public string relicDataID;
        public string grantableRewardDataID; // some relics may have specifics about their grantable reward
        public bool fromReroll;

        /// <summary>
        /// The stored id is built from the giver's id together with the location, so one giver can
        /// hold separate entries for different locations.
        /// </summary>
        public PregeneratedRelicReward(string relicRewardGiverID, RewardState.Location location, string relicDataID, string grantableRewardDataID, bool fromReroll = false)
        {
            id = new PregeneratedRewardID(relicRewardGiverID, location);
            this.relicDataID = relicDataID;
            this.grantableRewardDataID = grantableRewardDataID;
            this.fromReroll = fromReroll;
        }
    }

    [SerializeField, HideInInspector]
    private int currentBranch;
    [SerializeField, HideInInspector]
    private GameSequence gameSequence;
    [SerializeField, HideInInspector]
    private CardState eventCachedCard;
    /// <summary>
    /// FormerlySerializedAs lets saves that stored this list under the name "relics" still load
    /// into blessings.
    /// </summary>
    [SerializeField, FormerlySerializedAs("relics"), HideInInspector]
    private List<RelicState> blessings = new List<RelicState>();
    /// <summary>
    /// Unlike most fields here, covenants and mutators carry no SerializeField, so Unity's
    /// serializer skips them. AddCovenants and AddMutators also pass the new entries to
    /// startingConditions.
    /// </summary>
    private List<CovenantState> covenants = new List<CovenantState>();
    private List<MutatorState>  mutators = new List<MutatorState>();
    [SerializeField, HideInInspector]
    private RelicModifiedRules relicModifiedRules = new RelicModifiedRules();
    [SerializeField, HideInInspector]
    private List<PregeneratedRelicReward> pregeneratedRelicRewards = new List<PregeneratedRelicReward>();
    [SerializeField, HideInInspector]
    private List<CardState> deckState = new List<CardState>();
    [SerializeField, HideInInspector]
    private List<CardState> cachedDeckState = new List<CardState>();
    [SerializeField, HideInInspector]
    private List<CardState> mergedCardStates = new List<CardState>();
    [SerializeField, HideInInspector]
    private List<MerchantGoodState> merchantGoodStates = new List<MerchantGoodState>();
    [SerializeField, HideInInspector]
    private List<StoryEventState> storyEventStates = new List<StoryEventState>();
    [SerializeField, HideInInspector]
    private List<FollowupEventState> followupEventStates = new List<FollowupEventState>();
    [SerializeField, HideInInspector]
    private List<RewardState> rewardStates = new List<RewardState>();
    [SerializeField, HideInInspector]
    private RunState runState = new RunState();
    [SerializeField, HideInInspector]
    private ObfuscatedNumber maxTowerHP = new ObfuscatedNumber(0.0);
    [SerializeField, HideInInspector]
    private ObfuscatedNumber towerHP = new ObfuscatedNumber(0.0);
    /// <summary>
    /// HP value appended at each checkpoint. RecordBattleComplete treats the last two entries as
    /// before-battle and after-battle HP.
    /// </summary>
    [SerializeField, HideInInspector]
    private List<int> towerHPOverTime = new List<int>();
    [SerializeField, HideInInspector]
    private ObfuscatedNumber gold = new ObfuscatedNumber(0.0);
    [SerializeField, HideInInspector]
    private List<int> goldOverTime = new List<int>();
    [SerializeField, HideInInspector]
    private int combatScore;
    [SerializeField, HideInInspector]
    private int runTime;
    [SerializeField, HideInInspector]
    private HellforgedSaveData hellforgedSaveData = new HellforgedSaveData();

    [SerializeField, HideInInspector]
    private string storyStateJson = string.Empty;
    [SerializeField, HideInInspector]
    private StoryRecord storyRecord = new StoryRecord();
    [SerializeField, HideInInspector]
    private RandomState randomState = new RandomState();

    /// <summary>
    /// Buckets are not serialized, so they start empty after a load and are rebuilt on first use by
    /// GetRandomTrialDataFromList.
    /// </summary>
    [NonSerialized]
    private List<TrialDataBucket> trialDataBuckets = new List<TrialDataBucket>();
    /// <summary>
    /// Each of the three grantable lists holds JSON strings written by
    /// SaveGeneratedGrantableReward.
    /// </summary>
    [SerializeField, HideInInspector]
    private List<string> grantableCardRewards = new List<string>();
    [SerializeField, HideInInspector]
    private List<string> grantableRelicRewards = new List<string>();
    [SerializeField, HideInInspector]
    private List<string> grantableEnhancerRewards = new List<string>();
    [SerializeField, HideInInspector]
    private RunStats runStats = new RunStats();
    [SerializeField, HideInInspector]
    private int ssId;
    [SerializeField, HideInInspector]
    private List<RelicStateRecord> relicRecords = new List<RelicStateRecord>();
    [SerializeField, HideInInspector]
    private int battleModeRank;
    [SerializeField, HideInInspector]
    private string dailyChallengeStartDate;
    /// <summary>
    /// Scratch list that GetVictoryType fills and clears within one call.
    /// </summary>
    private List<int> wonBattleIndices = new List<int>(); // temp variable

    public List<RelicState> GetBlessings()
    {
        return blessings;
    }

    public List<CovenantState> GetCovenants()
    {
        return covenants;
    }

    public List<MutatorState> GetMutators()
    {
        return mutators;
    }

    public RelicModifiedRules GetRelicModifiedRules()
    {
        return relicModifiedRules;
    }

    public List<PregeneratedRelicReward> GetPregeneratedRelicRewards()
    {
        return GetRelicReward(false);
    }

    public List<PregeneratedRelicReward> GetRerolledPregeneratedRelicRewards()
    {
        return GetRelicReward(true);
    }

    /// <summary>
    /// Copies the list and walks it backward, removing entries whose fromReroll differs from the
    /// argument. Going backward keeps the remaining indices valid during RemoveAt. The returned
    /// list is new, but it holds the same entries.
    /// </summary>
    private List<PregeneratedRelicReward> GetRelicReward(bool fromReroll)
    {
        List<PregeneratedRelicReward> rewards = new List<PregeneratedRelicReward>(pregeneratedRelicRewards);
        for (int i = rewards.Count - 1; i >= 0; i--)
        {
            if (fromReroll && rewards[i].fromReroll == false)
            {
                rewards.RemoveAt(i);
            }
            else if(!fromReroll && rewards[i].fromReroll)
            {
                rewards.RemoveAt(i);
            }
        }
        return rewards;
    }

    public int GetCurrentBranch()
    {
        return currentBranch;
    }

    public void SetCurrentBranch(int branch)
    {
        currentBranch = branch;
    }

    public List<CardState> GetDeckState()
    {
        return deckState;
    }

    public List<CardState> GetCachedDeckState()
    {
        return cachedDeckState;
    }

    public List<CardState> GetMergedCardStates()
    {
        return mergedCardStates;
    }

    public RunState GetRunState()
    {
        return runState;
    }

    public StoryRecord GetStoryRecord()
    {
        return this.storyRecord;
    }

    public RunStats GetRunStats()
    {
        return runStats;
    }

    public int GetSsId()
    {
        return ssId;
    }

    /// <summary>
    /// Sets bit 4096 (bit 12) of ssId and leaves the other bits unchanged. InitializeSsId clears
    /// this bit.
    /// </summary>
    public void SetSsId()
    {
        ssId |= 4096;
    }

    /// <summary>
    /// With activeOnly false this returns the live stored list. With activeOnly true it returns a
    /// new filtered list, and the location argument is used only in that case.
    /// </summary>
    public List<MerchantGoodState> GetMerchantGoodStates(RewardState.Location location, bool activeOnly = false)
    {
        if (!activeOnly)
        {
            return merchantGoodStates;
        }

        List<MerchantGoodState> merchantGoods = new List<MerchantGoodState>(merchantGoodStates.Count);
        foreach (MerchantGoodState good in merchantGoodStates)
        {
            if (good.IsActive(location))
            {
                merchantGoods.Add(good);
            }
        }

        return merchantGoods;
    }

    public void AddMerchantGood(MerchantGoodState good)
    {
        merchantGoodStates.Add(good);
    }
    
    /// <summary>
    /// Matches on the reward data ID rather than on object identity, and returns the first stored
    /// good that matches.
    /// </summary>
    public bool HasMerchantGood(MerchantGoodState query, out MerchantGoodState savedGood)
    {
        savedGood = null;
        foreach (var s in merchantGoodStates)
        {
            if (s.RewardData.GetID() == query.RewardData.GetID())
            {
                savedGood = s;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Goods stay in the list; only this location is removed from them. With skipServices true,
    /// service goods keep the location. With skipServices false, every good loses it.
    /// </summary>
    public void ClearMerchantGoodStates(RewardState.Location location, bool skipServices)
    {
        foreach (var good in merchantGoodStates)
        {
            if (!skipServices || !good.IsService)
            {
                good.RemoveFromLocation(location);
            }
        }
    }

    /// <summary>
    /// Builds a new list on every call, so indices into it depend on which events are active at
    /// that distance.
    /// </summary>
    public List<StoryEventState> GetActiveStoryEventStates(int distance)
    {
        List<StoryEventState> activeStoryEvents = new List<StoryEventState>(storyEventStates.Count);

        foreach (StoryEventState story in storyEventStates)
        {
            if (story.IsActive(distance))
            {
                activeStoryEvents.Add(story);
            }
        }

        return activeStoryEvents;
    }

    /// <summary>
    /// index counts only the events active at distance, in stored order. Out-of-range indices,
    /// including negatives, log an error and return null.
    /// </summary>
    public StoryEventState GetStoryEventAtIndex(int distance, int index)
    {
        var activeStoryEvents = GetActiveStoryEventStates(distance);
        if (index >= 0 && index < activeStoryEvents.Count)
        {
            return activeStoryEvents[index];
        }
        
        Log.Error(LogGroups.Save, $"Requested story in save at index {index} but only {activeStoryEvents.Count} active stories exist for distance {distance}. Check save file.");
        return null;
    }

    public bool HasStoryEventAtIndex(int distance, int index)
    {
        var activeStoryEvents = GetActiveStoryEventStates(distance);

        if(activeStoryEvents == null)
        {
            return false;
        }

        return activeStoryEvents.HasIndex(index);
    }

    public void AddStoryEvent(StoryEventState story)
    {
        storyEventStates.Add(story);
    }

    /// <summary>
    /// Uses the state's Equals, so the returned savedEvent may be a different instance from query.
    /// </summary>
    public bool HasStoryEvent(StoryEventState query, out StoryEventState savedEvent)
    {
        savedEvent = null;
        foreach (var s in storyEventStates)
        {
            if (s.Equals(query))
            {
                savedEvent = s;
                return true;
            }
        }
        return false;
    }

    public bool HasStoryEvent(StoryEventData query)
    {
        foreach (var state in storyEventStates)
        {
            if (state.StoryEventData == query)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Walks backward so RemoveAt does not skip entries. Any state whose LoadFromFile returns false
    /// is discarded from the save.
    /// </summary>
    public void LoadStoryEventsFromFile(AllGameData allGameData, SaveManager saveManager)
    {
        for (int i = storyEventStates.Count - 1; i >= 0; i--)
        {
            var state = storyEventStates[i];
            if (!state.LoadFromFile(allGameData, saveManager))
            {
                storyEventStates.RemoveAt(i);
            }
        }
        for (int i = followupEventStates.Count - 1; i >= 0; i--)
        {
            var state = followupEventStates[i];
            if (!state.LoadFromFile(allGameData, saveManager))
            {
                followupEventStates.RemoveAt(i);
            }
        }
    }

    public void AddFollowupEvent(FollowupEventState followupState)
    {
        followupEventStates.Add(followupState);
    }

    public bool HasFollowupEvent(StoryEventData eventData)
    {
        foreach (var towerEvent in followupEventStates)
        {
            if (towerEvent.StoryEventData == eventData)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns a new list of the followup events not yet claimed.
    /// </summary>
    public List<FollowupEventState> GetActiveFollowupEvents()
    {
        List<FollowupEventState> activeEvents = new List<FollowupEventState>(followupEventStates.Count);
        foreach (var towerEvent in followupEventStates)
        {
            if (!towerEvent.Claimed)
            {
                activeEvents.Add(towerEvent);
            }
        }
        return activeEvents;
    }

    /// <summary>
    /// A state is included when it is active at the location. With unclaimedOnly true, claimed
    /// states are also left out.
    /// </summary>
    public List<RewardState> GetRewardStates(RewardState.Location location, bool unclaimedOnly = false)
    {
        List<RewardState> states = new List<RewardState>(rewardStates.Count);

        foreach (RewardState state in rewardStates)
        {
            if (state.IsActive(location) && !(state.Claimed && unclaimedOnly))
            {
                states.Add(state);
            }
        }

        return states;
    }

    public void AddReward(RewardState reward)
    {
        rewardStates.Add(reward);
    }

    public bool HasReward(RewardState query, out RewardState savedReward)
    {
        savedReward = null;
        foreach(var r in rewardStates)
        {
            if(r.Equals(query))
            {
                savedReward = r;
                return true;
            }
        }

        return false;
    }

    public List<string> GetGrantableCardRewards()
    {
        return grantableCardRewards;
    }

    public List<string> GetGrantableRelicRewards()
    {
        return grantableRelicRewards;
    }

    public List<string> GetGrantableEnhancerRewards()
    {
        return grantableEnhancerRewards;
    }

    /// <summary>
    /// Sets the id first so it is included in the JSON. The target list is chosen by comparing the
    /// static type T exactly with the three reward types, so a T other than those three is
    /// serialized but not added to any list.
    /// </summary>
    public void SaveGeneratedGrantableReward<T>(T data) where T : GrantableRewardData, IGrantableDataFromFileLoadable
    {
        data.SetIdFromData();
        string jsonData = JsonUtility.ToJson(data);
        if (typeof(T) == typeof(CardRewardData))
        {
            grantableCardRewards.Add(jsonData);
        }
        else if (typeof(T) == typeof(RelicRewardData))
        {
            grantableRelicRewards.Add(jsonData);
        }
        else if (typeof(T) == typeof(EnhancerRewardData))
        {
            grantableEnhancerRewards.Add(jsonData);
        }
    }

    public int GetTowerHP()
    {
        return Convert.ToInt32(towerHP.Value);
    }
    /// <summary>
    /// Every call with a value of zero or below pushes another HP and gold checkpoint, even when HP
    /// was already at zero.
    /// </summary>
    public void SetTowerHP(int setHP)
    {
        towerHP.Value = setHP;

        if (towerHP.Value <= 0)
        {
            SetHPGoldCheckpoint();
        }
    }

    public int GetMaxTowerHP()
    {
        return Convert.ToInt32(maxTowerHP.Value);
    }

    public void SetMaxTowerHP(int setMaxHP)
    {
        maxTowerHP.Value = setMaxHP;
    }

    public GameSequence GetGameSequence()
    {
        return gameSequence;
    }

    /// <summary>
    /// Work only happens on an actual change, so setting the same stage twice adds no duplicate
    /// checkpoint. BattleIntro records the HP before a battle and BattlePostCombatRewards records
    /// the HP after it. GameOver appends only a final gold value, so goldOverTime can end up one
    /// entry longer than towerHPOverTime.
    /// </summary>
    public void SetGameSequence(GameSequence setGameSequence)
    {
        if (gameSequence != setGameSequence)
        {
            gameSequence = setGameSequence;

            if (gameSequence == GameSequence.BattleIntro || gameSequence == GameSequence.BattlePostCombatRewards)
            {
                SetHPGoldCheckpoint();
            }

            if (gameSequence == GameSequence.GameOver)
            {
                goldOverTime.Add(GetGold());
            }
        }
    }

    public int GetGold()
    {
        return Convert.ToInt32(gold.Value);
    }
    public void SetGold(int setGold)
    {
        gold.Value = setGold;
    }

    /// <summary>
    /// Returns 0 unless the run's starting conditions enable Hellforged and its save data exists.
    /// The "is var" pattern always matches, so the null test is what guards the call.
    /// </summary>
    public int GetCrystals()
    {
        if (GetStartingConditions().EnabledDlcs?.Contains(LansaLix.DLC.Hellforged) == true)
        {
            if (this.GetDlcSaveData<HellforgedSaveData>(LansaLix.DLC.Hellforged) is var hellforgedSaveData && hellforgedSaveData != null)
            {
                return (hellforgedSaveData as HellforgedSaveData).GetCrystals();
            }
        }

        return 0;
    }

    public int GetCombatScore()
    {
        return combatScore;
    }

    public void SetCombatScore(int setScore)
    {
        combatScore = setScore;
    }

    /// <summary>
    /// Sums a battle score for each completed record, then applies each modifier in order to the
    /// running total. Distance is clamped to the last node, so with a run length of 8 a current
    /// distance of 8 is scored as 7.
    /// </summary>
    public int GetScore(BalanceData balanceData)
    {
        var scoringData = balanceData.GetScoringData();
        float score = 0;

        foreach (var battleRecord in completedBattles)
        {
            score += scoringData.CalculateBattleScore(battleRecord);
        }

        int currentDistance = Mathf.Clamp(GetRunState().GetCurrentDistance(), 0, GetRunState().GetRunLength() - 1);

        foreach (var modifier in scoringData.GetScoreModifiers(GetGold(), GetCrystals(), currentDistance))
        {
            score = modifier.ApplyTo(score);
        }

        return Mathf.RoundToInt(score);
    }

    /// <summary>
    /// Checks some of the save data to verify that all of the required bits are set up correctly. Should be after everything has been set up.
    /// </summary>
    public bool IsSetUp()
    {
        return GetMainClassID() != null && GetSubClassID() != null && runState.IsSetUp();
    }

    /// <summary>
    /// Returns the first record whose battleIndex matches, or null if there is none.
    /// </summary>
    public CompletedBattleRecord GetBattleRecord(int battleIndex)
    {
        return completedBattles.Find(c => c.battleIndex == battleIndex);
    }

    public bool IsVictorious(SaveManager saveManager)
    {
        return GetVictoryType(saveManager) != SaveManager.VictoryType.None;
    }

    // check if we won the final battle with a hellforged boss, or if we won all battles
    public SaveManager.VictoryType GetVictoryType(SaveManager saveManager)
    {
        // Hellforged victory needs a won record at the last distance whose scenario's boss is a
        // Hellforged boss. If that is not met, the method checks for a standard victory.
        int finalBattleIndex = GetRunState().GetRunLength() - 1;
        if(GetBattleRecords().Exists(b => b.battleIndex == finalBattleIndex && b.WonBattle()) &&
            saveManager.GetScenarioData(finalBattleIndex).GetSpawnPattern().GetBossType() == SpawnPatternData.BossType.HellforgedBoss)
        {
            return SaveManager.VictoryType.Hellforged;
        }

        // Standard victory needs a won record at every distance from 0 to runLength-1. Nodes that
        // require the Hellforged DLC are skipped when the DLC is not enabled or when crystals fall
        // short of requiredCrystals. For example, with run length 3, wins at 0 and 1, and node 2
        // needing 10 crystals while only 5 are held, the result is Standard.
        wonBattleIndices.Clear();

        foreach (CompletedBattleRecord battleRecord in completedBattles)
        {
            if (battleRecord.WonBattle())
            {
                wonBattleIndices.Add(battleRecord.battleIndex);
            }
        }

        bool wonAllBattles = true;

        for (int i = 0; i < runState.GetRunLength(); i++)
        {
            NodeState nodeState = runState.GetNodeStateAtDistance(i);

            if (nodeState.RequiresHellforgedDlc)
            {
                // only check hellforged bosses if the player has the DLC
                if (!GetStartingConditions().EnabledDlcs.Contains(LansaLix.DLC.Hellforged))
                {
                    continue;
                }

                // only check hellforged bosses if the player has enough crystals
                HellforgedSaveData hellforgedSaveData = this.GetDlcSaveData<HellforgedSaveData>(LansaLix.DLC.Hellforged);
                if (hellforgedSaveData == null || hellforgedSaveData.GetCrystals() < nodeState.requiredCrystals)
                {
                    continue;
                }
            }

            wonAllBattles = wonAllBattles && wonBattleIndices.Contains(i);
        }

        wonBattleIndices.Clear();
        return wonAllBattles ? SaveManager.VictoryType.Standard : SaveManager.VictoryType.None;
    }

    public int GetNumBattlesWon()
    {
        int numBattlesWon = 0;

        foreach (CompletedBattleRecord battleRecord in completedBattles)
        {
            if (battleRecord.WonBattle())
            {
                numBattlesWon++;
            }
        }

        return numBattlesWon;
    }

    /// <summary>
    /// Gives the distance travelled since the first record with the same relic data ID was made,
    /// for example granted at 3 and now at 7 gives 4. Only blessings with a meta condition get
    /// records, so other relics return 0.
    /// </summary>
    public int GetRelicBattleCount(RelicState relicState)
    {
        foreach (RelicStateRecord record in relicRecords)
        {
            if (record.relicState.GetRelicDataID() == relicState.GetRelicDataID())
            {
                return runState.GetCurrentDistance() - record.distanceGranted;
            }
        }

        return 0;
    }

    public List<int> GetTowerHPOverTime()
    {
        return towerHPOverTime;
    }

    public List<int> GetGoldOverTime()
    {
        return goldOverTime;
    }

    private void SetHPGoldCheckpoint()
    {
        towerHPOverTime.Add(GetTowerHP());
        goldOverTime.Add(GetGold());
    }

    /// <summary>
    /// Takes a snapshot of the deck's entries. Later adds and removes on deckState do not change
    /// cachedDeckState.
    /// </summary>
    public void CacheDeckState()
    {
        ResetCachedDeckState();

        cachedDeckState.AddRange(deckState);
    }

    private void ResetCachedDeckState()
    {
        cachedDeckState.Clear();
    }

    /// <summary>
    /// The id is the index returned by AddMergedCardState. Ids outside the list return null.
    /// </summary>
    public CardState GetMergedCardState(int id)
    {
        if(id < 0 || id >= mergedCardStates.Count)
        {
            return null;
        }

        return mergedCardStates[id];
    }

    /// <summary>
    /// Returns the new entry's index, which serves as its id. The id stays valid only as long as no
    /// earlier entry is removed.
    /// </summary>
    public int AddMergedCardState(CardState cardState)
    {
        mergedCardStates.Add(cardState);
        return mergedCardStates.Count - 1;
    }

    public void RecordBattleComplete(int battleDistance, int scenarioIndex, int turnsLasted, int totalTurns, ScenarioDifficulty difficulty, AllGameData allGameData)
    {
        // Reads the last two HP checkpoints, for example [30, 24] gives healthLost 6. With fewer
        // than two checkpoints, or when HP went up, the value is 0 or below and the NoDamage event
        // is chosen.
        int numHPRecords = towerHPOverTime.Count;
        int healthLost = numHPRecords >= 2 ? towerHPOverTime[numHPRecords - 2] - towerHPOverTime[numHPRecords - 1] : 0;
        // Any HP lost during the battle picks the WithDamage score event below. A battle with no
        // loss picks NoDamage.
        bool isStreaking = healthLost > 0;

        Log.Verbose(LogGroups.Gameplay, $"HP change during battle: {(numHPRecords >= 2 ? towerHPOverTime[numHPRecords - 2].ToString() : "???")}->{(numHPRecords >= 2 ? towerHPOverTime[numHPRecords - 1].ToString() : "???")} Lost health? {isStreaking}");

        ScoreEvent scoreEvent = ScoreEvent.NONE;
        // Difficulties not listed fall through to default and score as Normal.
        switch (difficulty)
        {
            case ScenarioDifficulty.Normal:
            default:
                scoreEvent = isStreaking ? ScoreEvent.NormalBattleWithDamage : ScoreEvent.NormalBattleNoDamage;
                break;
            case ScenarioDifficulty.Hard:
                scoreEvent = isStreaking ? ScoreEvent.HardBattleWithDamage : ScoreEvent.HardBattleNoDamage;
                break;
            case ScenarioDifficulty.Boss:
                scoreEvent = isStreaking ? ScoreEvent.BossBattleWithDamage : ScoreEvent.BossBattleNoDamage;
                break;
        }

        // bossHPRemaining is 0 for a win. trialID is null unless a trial is enabled at the current
        // node.
        CompletedBattleRecord completedRecord = new CompletedBattleRecord
        {
            battleIndex = battleDistance,
            scenarioIndex = scenarioIndex,
            scoreEvent = scoreEvent,
            healthLost = healthLost,
            bossHPRemaining = 0,
            turnsLasted = turnsLasted,
            totalTurns = totalTurns,
            trialID = GetTrialData(allGameData)?.GetID()
        };
        
        completedBattles.Add(completedRecord);
    }

    /// <summary>
    /// Loss records leave healthLost unset and store the boss HP that remained at the end of the
    /// battle.
    /// </summary>
    public void RecordBattleLost(int battleDistance, int scenarioIndex, int turnsLasted, int totalTurns, float setBossHPRemaining, ScenarioDifficulty difficulty, AllGameData allGameData)
    {
        ScoreEvent scoreEvent = ScoreEvent.NONE;
        switch (difficulty)
        {
            case ScenarioDifficulty.Normal:
            default:
                scoreEvent = ScoreEvent.NormalBattleLoss;
                break;
            case ScenarioDifficulty.Hard:
                scoreEvent = ScoreEvent.HardBattleLoss;
                break;
            case ScenarioDifficulty.Boss:
                scoreEvent = ScoreEvent.BossBattleLoss;
                break;
        }

        CompletedBattleRecord completedRecord = new CompletedBattleRecord
        {
            battleIndex = battleDistance,
            scenarioIndex = scenarioIndex,
            scoreEvent = scoreEvent,
            bossHPRemaining = setBossHPRemaining,
            turnsLasted = turnsLasted,
            totalTurns = totalTurns,
            trialID = GetTrialData(allGameData)?.GetID()
        };

        completedBattles.Add(completedRecord);
    }

    public string GetStoryState()
    {
        return storyStateJson;
    }

    public void SetStoryState(string state)
    {
        storyStateJson = state;
    }

    public CardState GetEventCachedCardState()
    {
        return eventCachedCard;
    }

    public void SetEventCachedCardState(CardState cardState)
    {
        eventCachedCard = cardState;
    }

    /// <summary>
    /// Only blessings with a meta condition get a RelicStateRecord, stamped with the current
    /// distance.
    /// </summary>
    public void AddBlessing(RelicState relicState)
    {
        blessings.Add(relicState);
        if(relicState.GetContainsMetaCondition())
        {
            RelicStateRecord record = new RelicStateRecord(relicState, runState.GetCurrentDistance());
            relicRecords.Add(record);
        }
    }

    /// <summary>
    /// List.Remove drops only the first equal entry. Records are matched by reference to this exact
    /// relic state.
    /// </summary>
    public void RemoveBlessing(RelicState relicState)
    {
        blessings.Remove(relicState);
        if(relicState.GetContainsMetaCondition())
        {
            relicRecords.RemoveAll(record => record.relicState == relicState);
        }
    }

    public void ClearBlessings()
    {
        blessings.Clear();
    }

    public void AddCovenants(List<CovenantState> newCovenants)
    {
        covenants.AddRange(newCovenants);
        startingConditions.AddRelicData(StartingConditions.RelicListType.Covenants, newCovenants);
    }
    public void AddMutators(List<MutatorState> newMutators)
    {
        mutators.AddRange(newMutators);
        startingConditions.AddRelicData(StartingConditions.RelicListType.Mutators, newMutators);
    }

    public void SetEnabledDlcs(List<LansaLix.DLC> dlcList)
    {
        startingConditions.SetEnabledDlcs(dlcList);
    }

    public void SetStartingConditionLevels(int mainClassLevel, int subClassLevel)
    {
        startingConditions.SetClassLevels(mainClassLevel, subClassLevel);
    }

    public void SetIsFtueRun(bool isFtue)
    {
        startingConditions.SetFtue(isFtue);
    }

    public RandomState GetRandomState()
    {
        return randomState;
    }
    public void SetRandomState(RandomState randomState)
    {
        this.randomState = randomState;
    }
    
    public TimeSpan GetRunTime()
    {
        return TimeSpan.FromSeconds(runTime);
    }

    /// <summary>
    /// Adds the span and truncates to whole seconds, so 100 s plus 2.7 s stores 102. The fraction
    /// lost on each call is not carried over to the next.
    /// </summary>
    public void UpdateRunTime(TimeSpan timeSpan)
    {
        runTime = (int)(GetRunTime() + timeSpan).TotalSeconds;
    }

    /// Used in SaveManager -> SetupGameData
    /// Handles the trial states stored in node data.
    public TrialData GetTrialData(AllGameData allGameData, bool onlyIfEnabled = true)
    {
        // With onlyIfEnabled false, the trial data is returned even when the current node's trial
        // is switched off.
        if(onlyIfEnabled && !GetTrialEnabled())
        {
            return null;
        }

        return GetCurrentTrialData(allGameData);
    }

    /// <summary>
    /// Trial info of the node at the current distance. It is null when there is no run state, no
    /// such node, or no trial on that node.
    /// </summary>
    public TrialInfo CurrentTrialInfo
    {
        get 
        {
            RunState runState = GetRunState();
            if (runState == null) return null;
            NodeState node = runState.GetNodeStateAtDistance(runState.GetCurrentDistance());
            return node?.trialInfo;
        }
    }

    public bool GetTrialEnabled() => CurrentTrialInfo?.trialEnabled ?? false;
    /// <summary>
    /// Does nothing when the current node has no trial info.
    /// </summary>
    public void SetTrialEnabled(bool enabled)
    {
        var info = CurrentTrialInfo;
        if (info != null) info.trialEnabled = enabled;
    }

    public TrialData GetCurrentTrialData(AllGameData allGameData)
    {
        if (String.IsNullOrEmpty(CurrentTrialInfo?.trialDataId))
        { 
            return null;
        }

        // An ID that does not resolve logs an error and gives null, the same result as having no
        // trial at all.
        TrialData data = allGameData.FindTrialData(CurrentTrialInfo.trialDataId);
        if (data == null)
        {
            Log.Error(LogGroups.Save, "Failed to find trial data with ID " + CurrentTrialInfo.trialDataId + " while loading save file.");
            return null;
        }

        return data;
    }

    // We should be careful with this function running it more then once per SR download
    // because this moves rng to the next state. 
    public TrialData GetRandomTrialDataFromList(TrialDataList trials, AllGameData allGameData)
    {
        if(trials == null)
        {
            return null;
        }

        if (trials.TrialsData == null)
        {
            return null;
        }

        if (trials.TrialsData.Length == 0)
        {
            return null;
        }

        TrialDataBucket pickedBucket = null;

        //check to see if we already have an entry for this kind of bucket
        foreach (var bucket in trialDataBuckets)
        {
            if(bucket.ListName == trials.ListName)
            {
                //we can use this Trial Data bucket.
                pickedBucket = bucket;
                pickedBucket.SetAllGameData(allGameData);
                break;
            }
        }

        //if we didn't already have a TrialDataBucket
        //create one.
        if (pickedBucket == null)
        {
            pickedBucket = new TrialDataBucket();
            pickedBucket.Setup(trials);
            pickedBucket.SetAllGameData(allGameData);
            trialDataBuckets.Add(pickedBucket);
        }

        // Pop advances the bucket, so two calls with the same list can return different trials.
        return pickedBucket.Pop();
    }

    public void LoadMerchantGoodsFromFile(SaveManager saveManager)
    {
        // Walks backward so removals keep the indices valid. Goods whose reward data fails to load
        // are discarded.
        for (int i = merchantGoodStates.Count - 1; i >= 0; i--)
        {
            MerchantGoodState good = merchantGoodStates[i];
            if (!good.LoadRewardData(saveManager))
            {
                merchantGoodStates.RemoveAt(i);
            }
        }
    }

    public void AddTrialId(string trialId, int distance)
    {
        // A null or empty trialId clears the node's trial info, and a non-empty one replaces it
        // with fresh info.
        if (GetNodeAtDistance(distance, out var nodeState))
        {
            if (!string.IsNullOrEmpty(trialId))
            {
                nodeState.trialInfo = new TrialInfo { trialDataId = trialId };
            }
            else
            {
                nodeState.trialInfo = null;
            }
        }
    }

    public void AddGeneratedBoss(string bossId, int distance)
    {
        if (GetNodeAtDistance(distance, out var nodeState))
        {
            nodeState.bossId = bossId;
        }
    }

    /// <summary>
    /// Returns an empty string when the node cannot be found. The node's bossId may itself be null
    /// if no boss was added.
    /// </summary>
    public string GetGeneratedBossId(int distance)
    {
        if (GetNodeAtDistance(distance, out var nodeState))
        {
            return nodeState.bossId;
        }
        return string.Empty;
    }

    /// <summary>
    /// This overload stores both the relic's data ID and the reward's own ID. The overload below
    /// stores null for the reward ID.
    /// </summary>
    public void AddPregeneratedRelicReward(IRewardGiver giver, RewardState.Location location, RelicRewardData relicReward, bool fromReroll = false)
    {
        pregeneratedRelicRewards.Add(new PregeneratedRelicReward(giver.GetRewardGiverID(), location, relicReward.GetRelicData().GetID(), relicReward.GetID(), fromReroll));
    }

    public void AddPregeneratedRelicReward(IRewardGiver giver, RewardState.Location location, RelicData relicData, bool fromReroll = false)
    {
        pregeneratedRelicRewards.Add(new PregeneratedRelicReward(giver.GetRewardGiverID(), location, relicData.GetID(), null, fromReroll));
    }

    /// <summary>
    /// A relic counts as reserved if the player owns it as a blessing, or if any pregenerated
    /// reward names it, rerolled or not.
    /// </summary>
    public bool IsRelicReserved(string relicID)
    {
        foreach (RelicState relic in blessings)
        {
            if (relic.GetRelicDataID() == relicID)
            {
                return true;
            }
        }

        foreach (PregeneratedRelicReward reward in pregeneratedRelicRewards)
        {
            if (reward.relicDataID == relicID)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Logs an error and returns false when the run state or the node is missing. nodeState is null
    /// whenever false is returned.
    /// </summary>
    private bool GetNodeAtDistance(int distance, out NodeState nodeState)
    {
        RunState runState = GetRunState();
        nodeState = null;
        if (runState == null)
        {
            Log.Error(LogGroups.Save, $"Cannot get node at distance [{distance}] because run state is null.");
            return false;
        }

        nodeState = runState.GetNodeStateAtDistance(distance);
        if (nodeState == null)
        {
            Log.Error(LogGroups.Save, $"Cannot get node at distance [{distance}] because node state is null.");
            return false;
        }

        return nodeState != null;
    }

    public void IncrementRunStat(RunStat.StatType statType, int value, string subType = null)
    {
        runStats.IncrementRunStatValue(statType, value, subType);
    }

    public void SetRunStat(RunStat.StatType statType, int value, string subType = null)
    {
        runStats.SetRunStatValue(statType, value, subType);
    }

    public int GetRunStat(RunStat.StatType statType, string subType = null)
    {
        return runStats.GetRunStatValue(statType, subType);
    }

    /// <summary>
    /// Random.Next excludes its upper bound, so the value falls in [Int32.MinValue,
    /// Int32.MaxValue). Bit 4096 is then cleared, so a new id starts without the flag that SetSsId
    /// sets.
    /// </summary>
    public void InitializeSsId()
    {
        System.Random r = new System.Random();
        ssId = r.Next(Int32.MinValue, Int32.MaxValue);

        // Clear SS flag
        ssId = ssId & ~4096;
    }

    public int GetBattleModeRank()
    {
        return battleModeRank;
    }

    public void SetBattleModeRank(int rank)
    {
        battleModeRank = rank;
    }

    /// <summary>
    /// Reads back the yyyy-MM-dd text. If the text is missing or does not parse, the result is
    /// default(DateTime).
    /// </summary>
    public DateTime GetDailyChallengeStartDate()
    {
        DateTime.TryParse(dailyChallengeStartDate, out var result);
        return result;
    }

    public void SetDailyChallengeStartDate(DateTime startDate)
    {
        dailyChallengeStartDate = startDate.ToString("yyyy-MM-dd");
    }

    /// <summary>
    /// Only Hellforged has data here. The "as T" cast gives null when T does not match
    /// HellforgedSaveData.
    /// </summary>
    public T GetDlcSaveData<T>(DLC dlc) where T : class, IDlcSaveData
    {
        if (dlc == DLC.Hellforged)
        {
            return hellforgedSaveData as T;
        }
        return null;
    }

    public void Sanitize()
    {
        // Keeps one blessing per id, as judged by RelicComparerById. HashSet enumeration order is
        // not guaranteed, so the list order may change. relicRecords is left as it is.
        blessings = new HashSet<RelicState>(blessings, new RelicComparerById()).ToList();
    }

    /// <summary>
    /// Besides "already at that version", the only supported step is from 64 to 65.
    /// </summary>
    public bool HasUpgradeTo(int versionDesired)
    {
        if (GetVersion() == versionDesired)
        {
            return true;
        }

        if (GetVersion() == 64 && versionDesired == 65)
        {
            return true;
        }

        return false;
    }

    public void UpgradeToVersion(int versionDesired)
    {
        // Asserts first. When no upgrade path applies, the version is left unchanged.
        Log.Assert(HasUpgradeTo(versionDesired), LogGroups.Save, $"Can't upgrade save data from version {GetVersion()} to {versionDesired}");

        if (GetVersion() == 64 && versionDesired == 65)
        {
            Log.Verbose(LogGroups.Save, $"Upgrading save data from version {GetVersion()} to {versionDesired}");
            runState.UpgradeVersion64To65();
            SetVersion(65);
        }
    }

    public SaveData CreatePreviewCopy()
    {
        // Instantiate clones the object. The lists below are then pointed at the original's
        // instances, so the preview and the original share deck, merged cards, blessings,
        // covenants and mutators, and changes to them through either one show in both.
        SaveData save = Instantiate(this);
        save.deckState = this.deckState;
        save.mergedCardStates = this.mergedCardStates;
        save.blessings = this.blessings;
        save.covenants = this.covenants;
        save.mutators = this.mutators;

        return save;
    }
}
