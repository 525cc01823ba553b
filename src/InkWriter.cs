/*
 * Runs an ink story for a story event and passes its lines, choices and end result to a registered
 * reader. Initialize builds the story and restores saved ink state. BeginStory seeds the random
 * generators from the knot name, jumps to the knot and calls AdvanceStory. AdvanceStory pulls one
 * line at a time: lines starting with ">>>" are run as game commands, and any other line goes to
 * the reader. A command handler's bool decides whether AdvanceStory keeps going at once or waits
 * for a reward callback to call it again. When the story ends, its state is written back through
 * the save manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ink;
using LansaLix;
using LansaLix.Loading;
using LansaLix.Logging;
using UnityEngine;
using Object = System.Object;
using Random = UnityEngine.Random;

// Writers write stuff, whether that's to a database, a file, or to a UI of some sort
public sealed class InkWriter : MonoBehaviour, IProvider, IClient
{
    [SerializeField] private AllGameData allGameData;

    private Ink.Runtime.Story _currentStory;
    private IInkReader _currentReader;
    private StoryEventData _currentStoryEventData;
    private StoryManager _storyManager;
    private SaveManager _saveManager;
    private ScreenManager _screenManager;
    private RelicManager _relicManager;
    private PlayerManager _playerManager;
    private StatusEffectManager _statusEffectManager;

    /// <summary>
    /// Lazily filled cache of character data keyed by id, built from allGameData on first access
    /// through CharactersById.
    /// </summary>
    private Dictionary<string, StoryCharacterData> _charactersById;
    private Dictionary<string, StoryCharacterData> CharactersById => _charactersById ??= allGameData.GetStoryCharacterDatasById();

    public static readonly string DEBUG_STORY_ID = "DEBUG_STORY";
    public static readonly string CHAMPION_ID = "CHAMPION";
    /// <summary>
    /// A command line looks like "&gt;&gt;&gt;NAME: arg1, arg2": the prefix marks it, the colon
    /// separates the name from its arguments, and commas separate the arguments.
    /// </summary>
    private static readonly string COMMAND_PREFIX = ">>>";
    private static readonly string COMMAND_DELIMITER = ":";
    private static readonly char COMMAND_ARG_DELIMITER = ',';
    private const string GIVE_REWARD_COMMAND = "GIVE_REWARD";
    private const string TRIGGER_ACHIEVEMENT_COMMAND = "TRIGGER_ACHIEVEMENT";
    private const string REMOVE_CARD_COMMAND = "REMOVE_CARD";
    private const string REMOVE_RELIC_COMMAND = "REMOVE_RELIC";
    private const string SHOW_REWARDS_COMMAND = "SHOW_REWARDS";
    private const string DAMAGE_TRAIN_COMMAND = "DAMAGE_TRAIN";
    private const string TAKE_GOLD_COMMAND = "TAKE_GOLD";

    /// <summary>
    /// Raised by TriggerAchievement with the achievement parsed from the ink command.
    /// </summary>
    public Signal<AchievementManager.Achievement> inkAchievementSignal = new Signal<AchievementManager.Achievement>();

    /// <summary>
    /// Rewards waiting for the end of the story; they are cleared when a story begins and after
    /// ShowRewards displays them, and handed to the reader when the story finishes.
    /// </summary>
    private List<RewardData> _rewards = new List<RewardData>();
    private Dictionary<string, InkCommandDelegate> _allInkCommands = new Dictionary<string, InkCommandDelegate>();

    /// <summary>
    /// A handler returns true to let AdvanceStory move straight on to the next line, or false to
    /// leave the story waiting until something else calls AdvanceStory.
    /// </summary>
    private delegate bool InkCommandDelegate(string[] args);
    
    private void Awake()
    {
        // Registers with the dependency injector so manager fields get filled in through
        // NewProviderAvailable; OnDestroy undoes both registrations.
        DepInjector.AddClient(this);
        DepInjector.AddProvider(this);
        SetupInkCommands();
    }

    private void OnDestroy()
    {
        DepInjector.RemoveClient(this);
        DepInjector.RemoveProvider(this);
    }

    /// <summary>
    /// The story must be created before Load, because Load writes the saved state into
    /// _currentStory; _saveManager must already be injected.
    /// </summary>
    public void Initialize(TextAsset masterStoryFile)
    {
        CreateStory(masterStoryFile);
        Load();
    }

    public void Load()
    {
        var storyState = _saveManager.GetStoryState();
        // An empty or missing save keeps the fresh story state from CreateStory.
        if (!String.IsNullOrEmpty(storyState))
        {
            _currentStory.state.LoadJson(storyState);
        }
    }

    public void BeginStory(StoryEventData storyData, IInkReader reader)
    {
        if (_currentStory == null)
        {
            Log.Warning(LogGroups.Ink, "Trying to AdvanceStory in InkWriter when no story has been created");
            return;
        }

        // Reseeding both generators from fixed hashes makes each knot's random results repeat the
        // same way every time it is entered; the ink seed below comes from the knot-specific
        // generator.
        RandomManager.ResetRng(RngId.Rewards, RandomManager.GetMurmurHash("story"));

        RandomManager.ResetRng(RngId.StoryEvents, RandomManager.GetMurmurHash(storyData.KnotName));

        _currentStory.state.SetSeed(RandomManager.Range(0, Int32.MaxValue, RngId.StoryEvents));
        
        _currentStoryEventData = storyData;
        _currentStory.ChoosePathString(storyData.KnotName);
        // The reader has to be set before AdvanceStory, otherwise AdvanceStory returns early
        // without producing any content.
        _currentReader = reader;
        _rewards.Clear();
        _storyManager.StateInspector.BindInkMethods(_currentStory);
        _storyManager.ShowEvent(storyData);
        AdvanceStory();
    }

    public void Reset(TextAsset masterStoryFile)
    {
        _currentStory = null;
        CreateStory(masterStoryFile);
    }

    /// <summary>
    /// Each call does one step. If a line is available, it either runs it as a command, or hands it
    /// to the reader with the current tags and choices and returns. If no line is available and
    /// choices remain, it hands over the choices. Otherwise it finishes the story. Calls do nothing
    /// when there is no story, no reader, or the story event screen is closed.
    /// </summary>
    public void AdvanceStory()
    {
        if (_currentStory == null)
        {
            Log.Warning(LogGroups.Ink, "Trying to AdvanceStory in InkWriter when no story has been created");
            return;
        }

        if (_currentReader == null)
        {
            Log.Debug(LogGroups.Ink, "Trying to AdvanceStory in InkWriter when no reader has been registered.");
            return;
        }

        if (!_screenManager.GetScreenActive(ScreenName.StoryEvent))
        {
            Log.Debug(LogGroups.Ink, "Trying to AdvanceStory in InkWriter when the story event screen is no longer active.");
            return;
        }

        if (_currentStory.canContinue)
        {
            var content = _currentStory.Continue();
            content = content.Trim();

            // Runs before the command check, so a command line keeps its full text unless the part
            // before its first colon happens to match a character id.
            var speaker = ExtractSpeaker(ref content);
            string command = null;
            List<string> commandArgs = null;


            if (content.StartsWith(COMMAND_PREFIX))
            {
                command = ParseCommandName(content);
                commandArgs = ParseCommandArgs(content);

                // A handler returning true moves straight on to the next line by recursion. On
                // false, or an empty name, the method ends here and the story waits for a callback
                // to call AdvanceStory.
                if (!String.IsNullOrEmpty(command) && HandleCommand(command, commandArgs.ToArray()))
                {
                    AdvanceStory();
                    return;
                }
            }
            else
            {
                _currentReader.OnContentReady(content, speaker, _currentStory.currentTags, _currentStory.currentChoices);
                return;
            }
        }
        else
        {
            // End of Story, give rewards
            if (_currentStory.currentChoices.Count > 0)
            {
                _currentReader.OnChoicesPresented(GetStoryChoiceData(_currentStory.currentChoices));
                return;
            }


            // The reader receives the pending rewards before the state is saved. Clearing the
            // reader afterwards makes later AdvanceStory calls return early until BeginStory sets
            // a new one.
            _currentReader.OnStoryFinished(_rewards);

            _saveManager.SetStoryState(_currentStory.state.ToJson());

            // No longer need to maintain a reference, as we are supposed to be done with this walk
            _currentReader = null;
        }
    }

    /// <summary>
    /// Needs a created story, because it serializes _currentStory without checking it.
    /// </summary>
    public void SaveCurrentStory()
    {
        _saveManager.SetStoryState(_currentStory.state.ToJson());
    }

    public void SelectChoice(int choiceIndex)
    {
        if (_currentStory == null)
        {
            Log.Warning(LogGroups.Ink, "Trying to ChooseChoice in InkWriter when no story has begun");
            return;
        }

        // Ink applies the choice, and AdvanceStory then reads the first line that follows from it.
        _currentStory.ChooseChoiceIndex(choiceIndex);
        AdvanceStory();
    }

    public T GetVariable<T>(string variableName)
    {
        // Returns default(T) when there is no story or the variable has no value.
        if (_currentStory == null || _currentStory.variablesState[variableName] == null)
        {
            return default(T);
        }

        // This is a plain cast from object, so T must match the stored runtime type exactly:
        // asking for long when ink holds an int throws InvalidCastException.
        return (T) _currentStory.variablesState[variableName];
    }

    public void SetVariable<T>(string variableName, T value)
    {
        // Writes are silently dropped when no story exists.
        if (_currentStory == null)
        {
            return;
        }
        _currentStory.variablesState[variableName] = value;
    }

    /// <summary>
    /// Offers every newly registered provider to each manager field; MapProvider is handed each
    /// field by ref.
    /// </summary>
    public void NewProviderAvailable(IProvider newProvider)
    {
        DepInjector.MapProvider(newProvider, ref _saveManager);
        DepInjector.MapProvider(newProvider, ref _storyManager);
        DepInjector.MapProvider(newProvider, ref _screenManager);
        DepInjector.MapProvider(newProvider, ref _relicManager);
        DepInjector.MapProvider(newProvider, ref _playerManager);
        DepInjector.MapProvider(newProvider, ref _statusEffectManager);
    }

    public void NewProviderFullyInstalled(IProvider newProvider)
    {
        // STUB - Called once AwakeComponent has been called on a provider
    }

    public void ProviderRemoved(IProvider removeProvider)
    {
        // STUB - Called when a provider is removed or scene is swapped
    }

    public void NewProviderFullyInitialized(IProvider initProvider)
    {
        // STUB - Called once StartComponent has been called on a provider
    }

    private void CreateStory(TextAsset masterStoryFile)
    {
        // The seed comes from a fixed hash, so a freshly built story always starts with the same
        // ink seed; BeginStory later replaces it per knot.
        _currentStory = new Ink.Runtime.Story(masterStoryFile.text);
        RandomManager.ResetRng(RngId.StoryEvents, RandomManager.GetMurmurHash("CreateStory"));
        _currentStory.state.SetSeed(RandomManager.Range(0, Int32.MaxValue, RngId.StoryEvents)); 
    }

    /// <summary>
    /// Dictionary.Add throws on a duplicate key, so this must run only once per instance, which
    /// Awake ensures.
    /// </summary>
    private void SetupInkCommands()
    {
        _allInkCommands.Add(GIVE_REWARD_COMMAND, GiveReward);
        _allInkCommands.Add(TRIGGER_ACHIEVEMENT_COMMAND, TriggerAchievement);
        _allInkCommands.Add(REMOVE_CARD_COMMAND, RemoveCard);
        _allInkCommands.Add(REMOVE_RELIC_COMMAND, RemoveArtifact);
        _allInkCommands.Add(DAMAGE_TRAIN_COMMAND, DamageTrain);
        _allInkCommands.Add(TAKE_GOLD_COMMAND, TakeGold);
        _allInkCommands.Add(SHOW_REWARDS_COMMAND, ShowRewards);
    }

    /// <summary>
    /// An unknown command is logged and treated as handled (true), so the story skips that line
    /// instead of stalling.
    /// </summary>
    private bool HandleCommand(string command, string[] args)
    {
        if (_allInkCommands.ContainsKey(command))
            return _allInkCommands[command].Invoke(args);
        else
        {
            Log.Error(LogGroups.Ink, "Could not find InkCommand with name: " + command);
            return true;
        }
    }

    /// <summary>
    /// Takes the text between the prefix and the first colon, or the end of the line if there is no
    /// colon. For "&gt;&gt;&gt;GIVE_REWARD: gold", the prefix is at 0 and the colon at 14, so
    /// Substring(3, 11) gives "GIVE_REWARD".
    /// </summary>
    private string ParseCommandName(string text)
    {
        var commandPrefixIdx = text.IndexOf(COMMAND_PREFIX);
        
        int commandEndIdx = text.IndexOf(COMMAND_DELIMITER);
        if (commandEndIdx == -1)
            commandEndIdx = text.Length;
        var commandNameLength = commandEndIdx - (commandPrefixIdx + COMMAND_PREFIX.Length);
        var commandStart = commandPrefixIdx + COMMAND_PREFIX.Length;
        return text.Substring(commandStart, commandNameLength).Trim();
    }

    /// <summary>
    /// Everything after the first colon is split on commas and each piece is trimmed:
    /// "&gt;&gt;&gt;DAMAGE_TRAIN: 5, x" gives ["5", "x"]. A line with no colon gives an empty list,
    /// which the handlers reject through their Length == 0 checks.
    /// </summary>
    private List<string> ParseCommandArgs(string text)
    {
        var commandArgStart = text.IndexOf(COMMAND_DELIMITER);
        if (commandArgStart == -1)
            return new List<string>();

        var commandArgLength = text.Length - (commandArgStart + 1);
        var charArray = new List<string>(text.Substring(commandArgStart + 1, commandArgLength).Trim().Split(COMMAND_ARG_DELIMITER));

        for (var i = 0; i < charArray.Count; i++)
        {
            charArray[i] = charArray[i].Trim();
        }

        return charArray;
    }

    /// <summary>
    /// Splits only at the first colon. "CHAMPION: Hi: there" looks up "CHAMPION"; if found, the
    /// line becomes "Hi: there". If not found, null is returned and the line stays untouched, so
    /// ordinary text containing colons survives.
    /// </summary>
    private StoryCharacterData ExtractSpeaker(ref string line)
    {
        StoryCharacterData speaker = null;
        var split = line.Split(new [] {':'}, 2);
        if (split.Length > 1)
        {
            var speakerId = split[0].Trim();
            speaker = GetCharacterData(speakerId);

            if (speaker != null)  // only remove this if a valid id was found
            {
                line = split[1].Trim();
            }
        }
        return speaker;
    }

    private StoryCharacterData GetCharacterData(string characterId)
    {
        if (CharactersById.ContainsKey(characterId))
            return CharactersById[characterId];

        return null;
    }

    /// <summary>
    /// Called from GiveReward, which returns false, so every path here must end by calling
    /// AdvanceStory once the player has seen or received the reward.
    /// </summary>
    private void GrantReward(RewardData rewardData)
    {
        var pregeneratedRewardIndex = _currentStoryEventData.GetPregeneratedRewardLocationIndex(rewardData);
        // A negative location index means the reward has no pregenerated slot in this event, so it
        // is gathered without an id.
        var pregeneratedRewardID = pregeneratedRewardIndex >= 0 ? new PregeneratedRewardID(_currentStoryEventData, 0, 0, pregeneratedRewardIndex) : null;

        var grantableRewards = new List<GrantableRewardData>();

        rewardData.GatherGrantableRewards(grantableRewards, _saveManager, pregeneratedRewardID);

        CardAnimator.DoClearRecentCardUpgrades.Dispatch();

        SoundManager.PlaySfxSignal.Dispatch(rewardData.CollectSFXCueName);
        // Flow path: all grantable rewards are shown together on the reward screen, and the story
        // resumes when that screen completes. Card-bearing rewards first have their cards loaded
        // behind a background loading task.
        if (rewardData.ShowRewardFlowInEvent)
        {
            var rewardStates = new List<RewardState>();
            var cardDatas = new List<CardData>();

            foreach (GrantableRewardData grantableReward in grantableRewards)
            {
                switch (grantableReward)
                {
                    case CardRewardData rewardCard:
                        cardDatas.Add(rewardCard.GetCardData());
                        break;
                    case ConvertCardRewardData rewardConvertCard:
                        cardDatas.Add(rewardConvertCard.GetOutputCardData());
                        break;
                    case BuildCardRewardData rewardBuildCard:
                        cardDatas.Add(rewardBuildCard.GetCardData());
                        break;
                    case SpellMergeRewardData rewardSpellMerge:
                        cardDatas.AddRange(rewardSpellMerge.GetAllCardData());
                        break;
                }
                var rewardState = new RewardState(grantableReward, _saveManager);
                rewardStates.Add(rewardState);
            }
            if (cardDatas.Count > 0)
            {
                LoadingScreen.AddTask(new LoadAdditionalCards(cardDatas, true, LoadingScreen.DisplayStyle.Background, () =>
                {
                    _screenManager.ShowScreen(ScreenName.Reward,
                        screen => (screen as RewardScreen).Show(rewardStates,
                            GrantableRewardData.Source.Event
                        )
                    );
                    _screenManager.OnScreenCompleted(ScreenName.Reward, _ => AdvanceStory());
                }));
            }
            else
            {
                _screenManager.ShowScreen(ScreenName.Reward,
                    screen => (screen as RewardScreen).Show(rewardStates,
                        GrantableRewardData.Source.Event
                    )
                );
                _screenManager.OnScreenCompleted(ScreenName.Reward, _ => AdvanceStory());
            }
        }
        else
        {
            // Direct path: each grantable reward is granted on its own, and only plain card
            // rewards that want an in-event animation preload their card.
            foreach (GrantableRewardData grantableReward in grantableRewards)
            {
                bool? rewardGranted = null;

                var rewardState = new RewardState(grantableReward, _saveManager);
                var cardDatas = new List<CardData>();
                
                switch (grantableReward)
                {
                    case CardRewardData rewardCard:
                        cardDatas.Add(rewardCard.GetCardData());
                        break;
                }
                if (cardDatas.Count > 0 && rewardState.RewardData.ShowRewardAnimationInEvent)
                {
                    LoadingScreen.AddTask(new LoadAdditionalCards(cardDatas, true, LoadingScreen.DisplayStyle.Background,
                        () =>{
                            rewardState.GrantReward(_saveManager, _playerManager, _screenManager,
                                (grantResult) =>
                                {
                                    // rewardGranted makes the first callback to fire, either the
                                    // grant result or the interaction completing, resume the
                                    // story; the other one is then ignored. The grant-result route
                                    // plays recent card upgrade animations before advancing.
                                    if (rewardGranted.HasValue == false)
                                    {
                                        rewardGranted = true;
                                        CardAnimator.DoRecentCardUpgradeAnimations.Dispatch(() => AdvanceStory(), null);
                                    }
                                }, interactionCompleteCallback: () =>
                                {
                                    if (rewardGranted.HasValue == false)
                                    {
                                        rewardGranted = true;
                                        AdvanceStory();
                                    }
                                }, source: GrantableRewardData.Source.Event);
                        })
                    );
                }
                else
                {
                    rewardState.GrantReward(_saveManager, _playerManager, _screenManager,
                        (grantResult) =>
                        {
                            if (rewardGranted.HasValue == false)
                            {
                                rewardGranted = true;
                                CardAnimator.DoRecentCardUpgradeAnimations.Dispatch(() => AdvanceStory(), null);
                            }
                        }, interactionCompleteCallback: () =>
                        {
                            if (rewardGranted.HasValue == false)
                            {
                                rewardGranted = true;
                                AdvanceStory();
                            }
                        }, source: GrantableRewardData.Source.Event);
                }
            }
        }
    }

    /// <summary>
    /// Works like the direct path of GrantReward but without a pregenerated id, and it calls the
    /// caller's callback instead of advancing the story. Only spell-merge rewards preload cards,
    /// and there is no interaction-complete callback, so only the grant result triggers
    /// rewardGrantedCallback.
    /// </summary>
    public void GrantDeckReward(RewardData rewardData, Action rewardGrantedCallback)
    {
        var grantableRewards = new List<GrantableRewardData>();

        rewardData.GatherGrantableRewards(grantableRewards, _saveManager, null);

        CardAnimator.DoClearRecentCardUpgrades.Dispatch();

        SoundManager.PlaySfxSignal.Dispatch(rewardData.CollectSFXCueName);
        foreach (GrantableRewardData grantableReward in grantableRewards)
        {
            bool? rewardGranted = null;

            var rewardState = new RewardState(grantableReward, _saveManager);
            var cardDatas = new List<CardData>();
            
            switch (grantableReward)
            {
                case SpellMergeRewardData rewardSpellMerge:
                    cardDatas.AddRange(rewardSpellMerge.GetAllCardData());
                    break;
            }
            if (cardDatas.Count > 0 && rewardState.RewardData.ShowRewardAnimationInEvent)
            {
                LoadingScreen.AddTask(new LoadAdditionalCards(cardDatas, true, LoadingScreen.DisplayStyle.Background,
                    () =>{
                        rewardState.GrantReward(_saveManager, _playerManager, _screenManager,
                            (grantResult) =>
                            {
                                if (rewardGranted.HasValue == false)
                                {
                                    rewardGranted = true;
                                    CardAnimator.DoRecentCardUpgradeAnimations.Dispatch(() => rewardGrantedCallback(), null);
                                }
                            }, source: GrantableRewardData.Source.Event);
                    })
                );
            }
            else
            {
                rewardState.GrantReward(_saveManager, _playerManager, _screenManager,
                    (grantResult) =>
                    {
                        if (rewardGranted.HasValue == false)
                        {
                            rewardGranted = true;
                            CardAnimator.DoRecentCardUpgradeAnimations.Dispatch(() => rewardGrantedCallback(), null);
                        }
                    }, source: GrantableRewardData.Source.Event);
            }
        }
    }

    /// <summary>
    /// Keeps ink's choice order, so a position in the returned list lines up with the index that
    /// SelectChoice passes to ink.
    /// </summary>
    private List<StoryChoiceData> GetStoryChoiceData(List<Ink.Runtime.Choice> choices)
    {
        var returnList = new List<StoryChoiceData>();
        for (int i = 0; i < choices.Count; ++i)
        {
            var data = new StoryChoiceData();
            data.Set(choices[i], _currentStoryEventData.KnotName, _saveManager, _statusEffectManager);
            returnList.Add(data);
        }

        return returnList;
    }

    /// <summary>
    /// Returns false on success because GrantReward resumes the story itself through its callbacks.
    /// Bad arguments or an unknown reward id return true, so the story just skips the line.
    /// </summary>
    public bool GiveReward(String[] args)
    {
        if (args == null || args.Length == 0)
        {
            Log.Error(LogGroups.Ink, "Invalid arguments for command GiveReward");
            return true;
        }

        var reward = _storyManager.GetAuthoredReward(args[0]);
        if (reward == null)
        {
            Log.Error(LogGroups.Ink, "GiveReward - Invalid reward ID: " + args[0]);
            return true;
        }

        GrantReward(reward);
        return false;
    }

    public bool TriggerAchievement(string[] args)
    {
        if (args == null || args.Length == 0)
        {
            Log.Error(LogGroups.Ink, "Invalid arguments for command TriggerAchievement");
            return true;
        }
        // Enum.TryParse is case-sensitive here, so the ink argument must match an Achievement name
        // exactly.
        if (Enum.TryParse(args[0], out AchievementManager.Achievement achvData))
        {
            inkAchievementSignal?.Dispatch(achvData);
            return true;
        }

        Log.Error(LogGroups.Ink, "No valid achievement could be found for " + args[0]);
        return true;
    }

    public bool DamageTrain(string[] args)
    {
        if (args == null || args.Length == 0)
        {
            Log.Error(LogGroups.Ink, "Invalid arguments for command DamageTrain");
            return true;
        }

        // A non-numeric argument leaves damageAmount at 0, so nothing happens to tower HP.
        int.TryParse(args[0], out var damageAmount);

        _playerManager.AdjustTowerHP(-damageAmount);

        // With "5" the tower loses 5 HP. If that brings it to 0 or below, false is returned and
        // the story stops advancing.
        if (_playerManager.GetTowerHP() <= 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Every failure is logged and returns true, so a missing card or a card not in the deck never
    /// blocks the story.
    /// </summary>
    public bool RemoveCard(string[] args)
    {
        if (args == null || args.Length == 0)
        {
            Log.Error(LogGroups.Ink, "Invalid arguments for command RemoveCard");
            return true;
        }

        var cardData = allGameData.FindCardDataByName(args[0]);
        if (cardData == null)
        {
            Log.Error(LogGroups.Ink, "RemoveCard - Invalid card ID: " + args[0]);
            return true;
        }

        CardState cardState = _saveManager.GetCardStateFromDeck(cardData);
        if (cardState == null)
        {
            Log.Error(LogGroups.Ink, "RemoveCard - Could not find CardState in Deck: " + args[0]);
            return true;
        }

        _saveManager.RemoveCardFromDeck(cardState);
        return true;
    }

    public bool RemoveArtifact(string[] args)
    {
        if (args == null || args.Length == 0)
        {
            Log.Error(LogGroups.Ink, "Invalid arguments for command RemoveArtifact");
            return true;
        }

        var relic = allGameData.FindCollectableRelicDataByName(args[0]);
        if (relic == null)
        {
            Log.Error(LogGroups.Ink, "RemoveArtifact - Invalid Relic ID: " + args[0]);
            return true;
        }

        RelicState relicState = _saveManager.GetRelicStateFromCollection(relic);
        if (relicState == null)
        {
            // A relic the player doesn't own is only a warning, unlike the error for an unknown
            // relic id.
            Log.Warning(LogGroups.Ink, "RemoveArtifact - Could not find RelicState in Collection: " + args[0]);
            return true;
        }

        _saveManager.RemoveRelic(relicState);

        return true;
    }

    /// <summary>
    /// Gathers every pending reward using its pregenerated slot, opens the reward screen and
    /// empties the list. It returns true, so the story keeps advancing while the screen is open.
    /// </summary>
    public bool ShowRewards(string[] args = null)
    {
        if (_rewards.Count > 0)
        {
            var grantableRewards = new List<GrantableRewardData>();

            foreach (var eventReward in _rewards)
            {
                var pregeneratedRewardId = new PregeneratedRewardID(_currentStoryEventData, 0, 0, _currentStoryEventData.GetPregeneratedRewardLocationIndex(eventReward));

                eventReward.GatherGrantableRewards(grantableRewards, _saveManager, pregeneratedRewardId);
            }

            List<RewardState> rewardsToShow = grantableRewards.Select(r => new RewardState(r, _saveManager)).ToList();

            _screenManager.SetScreenActive(ScreenName.Reward, true, screen => (screen as RewardScreen).Show(rewardsToShow, GrantableRewardData.Source.Event));

            _rewards.Clear();
        }

        return true;
    }

    public bool TakeGold(string[] args)
    {
        if (args == null || args.Length == 0)
        {
            Log.Error(LogGroups.Ink, "Invalid arguments for command TakeGold");
            return true;
        }

        // A non-numeric argument parses as 0; "25" removes 25 gold.
        int.TryParse(args[0], out var goldToTake);

        _saveManager.AdjustGold(goldToTake * -1);

        return true;
    }
}
