/*
 * Holds the authored settings for one story event and answers whether the event may appear in a
 * given run. The availability checks (distance window, excluded mutator, unlocked class count,
 * covenant level) each test one rule against the run or save state, and a caller has to combine
 * them. It also exposes the event's reward list so reward code can list the rewards and find each
 * one's position in that list.
 */
using LansaLix;
using LansaLix.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


[CreateAssetMenu(fileName = "StoryEventData", menuName = "Hades/StoryEventData", order = 2107)]
public sealed class StoryEventData : GameData, IRewardGiver
{
    /// <summary>
    /// Together with knotName, identifies the story content to play.
    /// </summary>
    [Header("StoryEventData")]
    [SerializeField]
    private string storyId;
    [SerializeField]
    private string knotName;
    [SerializeField]
    private StoryEventAssetFrame eventPrefab;
    [SerializeField]
    private List<FollowupEventData> followupEvents;
    [SerializeField]
    [Range(0, 25)]
    private int covenantLevelRequired;
    [SerializeField]
    private bool allClassesNeededToShow;
    /// <summary>
    /// Lower and upper bounds for the map distance the event may appear at. Both ends are inclusive
    /// in IsDistanceValid.
    /// </summary>
    [SerializeField]
    private int minDistanceAllowed;
    [SerializeField]
    private int maxDistanceAllowed;
    /// <summary>
    /// When set, the event is rejected in any run that has this mutator active.
    /// </summary>
    [SerializeField]
    private MutatorData excludedMutator;
    [SerializeField]
    private DLC associatedDLC;
    [SerializeField]
    private bool requireDlcModeActive;
    [SerializeField]
    [Range(1f, 10f)]
    private int numRunsCompletedToSee = 1;
    [SerializeField]
    [Range(0f, 100f)]
    private int priorityTicketCount = 1;
    [SerializeField]
    [Range(1, 6)]
    private int numClassesNeededToShow = 1;
    [SerializeField]
    private int numCrystalsRequired;
    /// <summary>
    /// Other story events listed against this one, exposed through ExcludingStoryEventData.
    /// </summary>
    [SerializeField]
    private List<StoryEventData> excludingEventData = new List<StoryEventData>();
    [SerializeField]
    private List<RewardData> possibleRewards = new List<RewardData>();

    public string StoryId => storyId;
    public string KnotName => knotName;
    /// <summary>
    /// Always false for story events, whatever the asset holds.
    /// </summary>
    public bool UseSpeechBubble => false;
    public DLC DLC => associatedDLC;
    public bool RequireDLCModeActive => requireDlcModeActive;
    public StoryEventAssetFrame EventPrefab => eventPrefab;
    public List<FollowupEventData> FollowupEvents => followupEvents;
    public int NumRunsCompletedToSee => numRunsCompletedToSee;
    public int PriorityTicketCount => priorityTicketCount;
    public int NumCrystalsRequired => numCrystalsRequired;
    public List<StoryEventData> ExcludingStoryEventData => excludingEventData;

    public IEnumerable<RewardData> GetPossibleRewards()
    {
        return possibleRewards;
    }

    /// <summary>
    /// Uses the asset's data ID rather than storyId, so reward bookkeeping is keyed the same way as
    /// other game data.
    /// </summary>
    public string GetRewardGiverID()
    {
        return GetID();
    }

    /// <summary>
    /// Both bounds are inclusive. With min 2 and max 5, distances 2 through 5 pass and 1 or 6 fail.
    /// With both left at 0, only distance 0 passes.
    /// </summary>
    public bool IsDistanceValid(int distance)
    {
        return (distance >= minDistanceAllowed) && (distance <= maxDistanceAllowed);
    }

    /// <summary>
    /// Compares the excluded mutator's ID with each active mutator's relic data ID. One match is
    /// enough to reject the event.
    /// </summary>
    public bool IsValidGivenMutators(List<MutatorState> mutators)
    {
        if(excludedMutator == null)
        {
            return true;
        }

        foreach (MutatorState mutatorState in mutators)
        {
            string id = mutatorState.GetRelicDataID();
            if (excludedMutator.GetID() == id)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Multiplayer runs skip this check. Otherwise it counts classes unlocked in the save. With
    /// allClassesNeededToShow set, every class in the balance data must be unlocked. Otherwise
    /// numClassesNeededToShow must be reached, so 4 unlocked against a need of 3 passes.
    /// </summary>
    public bool NumClassesUnlockedValid(SaveManager saveManager)
    {
        if (saveManager.IsMultiplayerRun())
        {
            return true;
        }

        List<ClassData> unlockedClassData = saveManager.GetBalanceData().GetClassDatas().Where(c => saveManager.IsUnlocked(c, false)).ToList();
        
        int targetNumClasses = allClassesNeededToShow ? saveManager.GetBalanceData().GetClassDatas().Count : numClassesNeededToShow;
        
        return unlockedClassData.Count >= targetNumClasses;
    }

    /// <summary>
    /// Multiplayer runs skip the covenant requirement. Otherwise the save's ascension level must be
    /// at least covenantLevelRequired.
    /// </summary>
    public bool CovenantLevelValid(SaveManager saveManager)
    {
        if (saveManager.IsMultiplayerRun())
        {
            return true;
        }

        return saveManager.GetAscensionLevel() >= covenantLevelRequired;
    }

    /// <summary>
    /// Returns the reward's position in possibleRewards, or -1 when the reward is not in the list.
    /// </summary>
    public int GetPregeneratedRewardLocationIndex(RewardData rewardData)
    {
        return possibleRewards.IndexOf(rewardData);
    }

    #region TestStoryMethods
    /// <summary>
    /// Builds an instance that uses the debug story ID, so any knot can be played without an
    /// authored asset.
    /// </summary>
    public static StoryEventData GetTestStory(string testStoryKnotName)
    {
        return new StoryEventData()
        {
            storyId = InkWriter.DEBUG_STORY_ID,
            knotName = testStoryKnotName
        };
    }
    #endregion
}
