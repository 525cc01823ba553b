/*
 * Runs story playback for the scene. At start it sets up the Ink writer on the same GameObject
 * from the master story file, creates the state inspector and registers itself with the dependency
 * injector. As providers appear, it picks up the save manager, relic manager and cheat screen.
 * Once both managers are known, it initializes the inspector. Its other methods forward story
 * actions to the writer and the save's story record, and search the authored story reward list.
 */
using Ink.Runtime;
using LansaLix;
using LansaLix.Logging;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class StoryManager : MonoBehaviour, IProvider, IClient
{
    [SerializeField]
    private AllGameData _allGameData;
    [SerializeField]
    private List<CardUpgradeMaskData> _inkStateInspectorFilters;
    [SerializeField]
    private List<SpellMergeRewardData> _inkSpellMergeRewards;

    public InkWriter InkWriter { get; private set; }

    private RewardDataList StoryRewardList => _allGameData.GetStoryRewardList();
    public TextAsset MasterStoryFile => _allGameData.GetBalanceData().MasterStoryFile;
    public InkStateInspector StateInspector => _stateInspector;

    private SaveManager _saveManager;
    private RelicManager _relicManager;
    private CheatScreen _cheatScreen;
    private InkStateInspector _stateInspector;

    /// <summary>
    /// Initialize runs before registration, so the writer and inspector exist by the time other
    /// components can reach this provider.
    /// </summary>
    void Start()
    {
        AppManager.LogManagerStartBegin(GetType());
        Initialize();
        DepInjector.AddProvider(this);
        AppManager.LogManagerStartEnd(GetType());
    }

    /// <summary>
    /// Removes the cheats by the same group name used when adding them.
    /// </summary>
    void OnDestroy()
    {
        DepInjector.Remove<StoryManager>(this);

        _cheatScreen?.RemoveCheats("StoryManager");
    }

    public void ShowEvent(StoryEventData storyData)
    {
        _saveManager.GetStoryRecord().ShowEvent(storyData);
    }

    /// <summary>
    /// Advances the Ink story first, then records in the save that the choice was seen.
    /// </summary>
    public void SelectChoice(Choice choice)
    {
        InkWriter.SelectChoice(choice.index);
        _saveManager.SetStoryChoiceSeen(choice);
    }

    /// <summary>
    /// Clears per-run counts in the story record and restarts the writer from the master story
    /// file.
    /// </summary>
    public void ResetRun()
    {
        _saveManager.GetStoryRecord().ResetRun();
        InkWriter.Reset(MasterStoryFile);
    }

    public void LoadCurrent()
    {
        if(InkWriter != null)
            InkWriter.Load();
    }

    /// <summary>
    /// Matches on the asset's Unity object name, not a data ID, and returns the first match. Null
    /// or empty IDs return null. Null list entries are logged and skipped.
    /// </summary>
    public RewardData GetAuthoredReward(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }

        for (int i = 0; i < StoryRewardList.Rewards.Count; i++)
        {
            RewardData current = StoryRewardList.Rewards[i];
            
            if (current == null)
            {
                Log.Error(LogGroups.Ink, "Found NULL StoryReward item in StoryRewardList.");
                continue;
            }

            if (current.name.Equals(id))
            {
                return StoryRewardList.Rewards[i];
            }
        }

        return null;
    }

    public List<CardData> CollectAllStoryCards()
    {
        return CollectAllStoryCards(StoryRewardList);
    }

    /// <summary>
    /// Gathers every card a story reward can grant. Each reward is tested in turn as a card reward,
    /// a convert reward's output card, and a build-card reward, and the first card found is kept.
    /// Spell merge rewards add all their cards. Any other reward type adds nothing.
    /// </summary>
    public static List<CardData> CollectAllStoryCards(RewardDataList storyRewardList)
    {
        if (storyRewardList == null)
        {
            return new List<CardData>(0);
        }

        // The capacity is only a starting size, since spell merge rewards can add several cards
        // each.
        List<CardData> storyCards = new List<CardData>(storyRewardList.Rewards.Count);

        foreach (RewardData rewardData in storyRewardList.Rewards)
        {
            CardData card = (rewardData as CardRewardData)?.GetCardData();
            if (card != null)
            {
                storyCards.Add(card);
                continue;
            }

            card = (rewardData as ConvertCardRewardData)?.GetOutputCardData();
            if (card != null)
            {
                storyCards.Add(card);
                continue;
            }

            card = (rewardData as BuildCardRewardData)?.GetCardData();
            if (card != null)
            {
                storyCards.Add(card);
                continue;
            }

            SpellMergeRewardData rewardCardGroup = rewardData as SpellMergeRewardData;
            if (rewardCardGroup != null)
            {
                storyCards.AddRange(rewardCardGroup.GetAllCardData());
                continue;
            }
        }

        return storyCards;
    }

    /// <summary>
    /// Only relic rewards with a non-null relic contribute. A null list gives an empty result.
    /// </summary>
    public static List<RelicData> CollectAllStoryRelics(RewardDataList storyRewardList)
    {
        if (storyRewardList == null)
        {
            return new List<RelicData>(0);
        }

        List<RelicData> storyRelics = new List<RelicData>(storyRewardList.Rewards.Count);

        foreach (RewardData rewardData in storyRewardList.Rewards)
        {
            RelicData relic = (rewardData as RelicRewardData)?.GetRelicData();
            if (relic != null)
            {
                storyRelics.Add(relic);
                continue;
            }
        }

        return storyRelics;
    }

    /// <summary>
    /// Called for each provider that arrives. MapProvider fills a field when the provider matches
    /// that type.
    /// </summary>
    public void NewProviderAvailable(IProvider newProvider)
    {
        DepInjector.MapProvider<SaveManager>(newProvider, ref _saveManager);
        DepInjector.MapProvider<RelicManager>(newProvider, ref _relicManager);

        // The cheat is added only when the cheat screen is actually mapped here.
        if (DepInjector.MapProvider<CheatScreen>(newProvider, ref _cheatScreen))
        {
            _cheatScreen.AddCheat("Reset Story", "StoryManager", ResetRun, false);
        }

        // This can run again for each later provider once both managers are set.
        if(_saveManager != null && _relicManager != null)
        {
            StateInspector.Initialize(_saveManager, _relicManager);
        }
    }
    public void NewProviderFullyInstalled(IProvider newProvider)
    {}
    public void ProviderRemoved(IProvider removeProvider)
    {}

    /// <summary>
    /// Reuses an existing writer or inspector instead of replacing it.
    /// </summary>
    private void Initialize()
    {
        if (InkWriter == null)
        {
            InkWriter = GetComponent<InkWriter>();
        }

        InkWriter.Initialize(MasterStoryFile);

        if(_stateInspector == null)
        {
            _stateInspector = new InkStateInspector(_inkStateInspectorFilters, _inkSpellMergeRewards);
        }
    }
}
