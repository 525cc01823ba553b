/*
 * Coordinates the lifecycle of a game run: starting new, challenge, matchmade and sharecode runs,
 * continuing saved ones, leaving them and ending them, and routing the player through loading
 * tasks and screens. The class gets its collaborators through dependency-injection callbacks and
 * mostly orders calls into the save manager, which holds the run state that every flow reads and
 * resets. Network-backed flows share one pattern: a waiting dialog, a local ignore flag set on
 * cancel, and success or error callbacks that fall back to the main menu. Deep links are stored as
 * they arrive and polled every frame until the game is ready to act on them.
 */
using System;
using UnityEngine;
using Path = System.IO.Path;
using System.Collections.Generic;
using System.Threading.Tasks;
using LansaLix;
using LansaLix.Logging;
using LansaLix.Loading;
using LansaLix.Audio;
using LansaLix.Networking;
using Mono.Data.Sqlite;
using LansaLix.Analytics;

public class GameStateManager : MonoBehaviour, IProvider, IClient
{
    /// <summary>
    /// Localization keys for confirmation texts, set in the inspector; the win-streak variants are
    /// chosen when the active run type has a win streak.
    /// </summary>
    [SerializeField]
    [LocalizedTextKey]
    private string confirmAbandonRunKey;

    [SerializeField]
    [LocalizedTextKey]
    private string confirmAbandonRunWinStreakKey;

    [SerializeField]
    [LocalizedTextKey]
    private string confirmAbandonQuickRestartKey;

    [SerializeField]
    [LocalizedTextKey]
    private string confirmAbandonQuickRestartWinStreakKey;

    [SerializeField]
    [LocalizedTextKey]
    private string confirmAbandonDailyRunKey;

    [SerializeField]
    [LocalizedTextKey]
    private string confirmAbandonSharecodeRunKey;

    [SerializeField]
    [LocalizedTextKey]
    private string confirmFollowDeepLinkChallengeKey;

    [SerializeField]
    [LocalizedTextKey]
    private string confirmFollowDeepLinkDailyKey;

    [SerializeField]
    [LocalizedTextKey]
    private string confirmFollowDeepLinkHellRushKey;

    [SerializeField]
    [LocalizedTextKey]
    private string confirmFollowDeepLinkRunResultKey;

    [SerializeField]
    [LocalizedTextKey]
    private string leaveBattleForDeepLinkWarningKey;

    /// <summary>
    /// Main class and subclass used to build the starting conditions of a run when the FTUE
    /// scenario has not been seen yet.
    /// </summary>
    [Space]
    [SerializeField]
    private ClassData ftueMainClass;

    [SerializeField]
    private ClassData ftueSubClass;

    /// <summary>
    /// Collaborators filled in by NewProviderAvailable as providers register; they stay null until
    /// then, so most methods assume that registration has already happened.
    /// </summary>
    private SaveManager saveManager;
    private ScreenManager screenManager;
    private PubSubManager pubsubManager;
    private CheatScreen cheatManager;
    private SoundManager soundManager;
    private BattleModeManager battleModeManager;
    /// <summary>
    /// Last confirmation dialog opened for abandoning a sharecode run; its button callbacks use it
    /// to show or hide the spinner and to close it.
    /// </summary>
    private Dialog confirmAbandonRunDialog;

    //Used to decide when to start any deeplinks that may be waiting in AppManager
    private DeepLinkWatcher _deepLinkWatcher;               
    
    /// <summary>
    /// Becomes true the first time the main menu is active and never goes back to false; deep links
    /// wait until it is set.
    /// </summary>
    private bool _hasMainMenuEverBeenShown = false;

    /// <summary>
    /// Shared between the matchmaking error callback and the dialog-instantiated callback, so a
    /// dialog created after an error closes itself instead of spinning.
    /// </summary>
    private bool showMatchmakingDialog = true;

    /// <summary>
    /// Starts as allowed with no deny reason, so a daily run can request cross-play before any
    /// platform check has run; later checks overwrite it.
    /// </summary>
    private PermissionCheckResult _lastCrossPlayPermissionCheck = new PermissionCheckResult { HasPrivilege = true, DenyReasonPreLocalized = string.Empty };


    /// <summary>
    /// Dispatched with the run type once the class assets of a starting or continued run have
    /// loaded.
    /// </summary>
    public Signal<RunType> runStartedSignal = new Signal<RunType>();

    /// <summary>
    /// Registers this object as a provider and hooks the platform callbacks; OnDestroy reverses
    /// each of these steps.
    /// </summary>
    void Start()
    {
        AppManager.LogManagerStartBegin(GetType());

        DepInjector.AddProvider(this);
        // Incoming deep links are only stored by ReceiveDeepLinkData; Update handles them later.
        _deepLinkWatcher = new DeepLinkWatcher(Path.GetTempPath(), this);
        _deepLinkWatcher.DeepLinkRequestedEvent += ReceiveDeepLinkData;
        AppManager.PlatformServices.PlayerSigningOut += HandlePlayerSigningOut;
        AppManager.PlatformServices.ReturnToMainMenu = () =>
        {
            screenManager.ReturnToMainMenu();
        };

        AppManager.LogManagerStartEnd(GetType());
    }

    /// <summary>
    /// Removes every listener added in Start and NewProviderAvailable; the null-conditional calls
    /// cover collaborators that never registered.
    /// </summary>
    private void OnDestroy()
    {
        DepInjector.RemoveProvider(this);
        saveManager?.pyreHPChangedSignal.RemoveListener(HandleTowerHPChanged);
        pubsubManager?.SubscribeSuccessfulSignal.RemoveListener(HandleSuccessfulSubscribe);
        screenManager?.screenChangedSignal.RemoveListener(HandleScreenChanged);
        cheatManager?.RemoveCheats("GameState");
        AppManager.PlatformServices.PlayerSigningOut -= HandlePlayerSigningOut;
        AppManager.PlatformServices.ReturnToMainMenu = null;
    }

    /// <summary>
    /// Polls for a pending deep link every frame, since it may only be handled once the menu,
    /// network token and save data are ready.
    /// </summary>
    void Update()
    {
        AppManager.LogManagerUpdate(GetType(), "");
        TryToHandleDeeplink();
        AppManager.LogManagerUpdate(GetType(), "2");

    }

    /// <summary>
    /// Battle mode is reset to a timer scalar of 1 first; without autoConfirm the old run is erased
    /// only after ConfirmEraseRun gets the player's consent, otherwise the next run starts at once
    /// without a reset.
    /// </summary>
    public void StartNewRun(RunType runType, string sharecode = "", Action onRunLoaded = null, bool autoConfirm = false)
    {
        battleModeManager.ResetBattleMode(1);

        if (!autoConfirm)
        {
            ConfirmEraseRun(runType, sharecode, () =>
            {
                ResetOldRunAndStartNextRun(runType, sharecode);
            });
        }
        else
        {
            InnerStartNextRun(runType, sharecode);
        }
    }
    
    /// <summary>
    /// Tracks the FTUE flag and the class defeat before ResetSave, because both read the run that
    /// is about to be wiped.
    /// </summary>
    private void ResetOldRunAndStartNextRun(RunType runType, string sharecode)
    {
        saveManager.SetFtueScenarioSeenIfAdvanced();
        saveManager.TrackClassDefeat();
        saveManager.ResetSave();

        InnerStartNextRun(runType, sharecode);
    }
    
    /// <summary>
    /// Players who have seen the FTUE scenario go to class selection once its assets load; others
    /// start an FTUE run at once with the preset classes at their saved levels.
    /// </summary>
    private void InnerStartNextRun(RunType runType, string sharecode)
    {
        if (saveManager.GetHasSeenFtueScenario())
        {
            LoadingScreen.AddTask(new LoadClassSelectionAssets(() => screenManager.ShowScreen(ScreenName.ClassSelection)));
        }
        else
        {
            var startingConditions = new StartingConditions();
            startingConditions.SetMainClass(ftueMainClass.GetID(), saveManager.GetClassLevel(ftueMainClass.GetID()));
            startingConditions.SetSubclass(ftueSubClass.GetID(), saveManager.GetClassLevel(ftueSubClass.GetID()));

            this.StartRun(runType, sharecode, startingConditions, true);
        }
    }

    /// <summary>
    /// Builds a fresh run from the starting conditions: reset the save for this run type and
    /// sharecode, apply classes, ascension, challenge, mutators and DLCs, mark FTUE, then SetupRun,
    /// analytics and StartGame in that order.
    /// </summary>
    public void StartRun(RunType runType, string sharecode, StartingConditions startingConditions, bool isFtue)
    {
        // A class ID with no matching data logs as RANDOM instead of failing.
        string mainClass = saveManager.GetAllGameData().FindClassData(startingConditions.Class)?.GetTitle() ?? "RANDOM";
        string subClass = saveManager.GetAllGameData().FindClassData(startingConditions.Subclass)?.GetTitle() ?? "RANDOM";

        Log.Verbose(LogGroups.Gameplay, $"Selected class {mainClass}, subclass {subClass}, ascension level {startingConditions.AscensionLevel}");

        saveManager.ResetSave(runType, sharecode);
        saveManager.SetActiveRunType(runType);
        saveManager.LoadClassesFromStartingConditions(startingConditions);
        saveManager.SetAscensionLevel(startingConditions.AscensionLevel);
        saveManager.SetSpChallenge(startingConditions.SpChallengeId);
        saveManager.AddMutatorsById(startingConditions.Mutators);
        saveManager.SetRunDLCs(startingConditions.EnabledDlcs);

        saveManager.SetIsFtueRun(isFtue);
        saveManager.SetupRun();

        AnalyticsTrackRunStart(saveManager);

        StartGame(runType, sharecode);
    }
    
    /// <summary>
    /// With no saved run for this type and sharecode, it falls through to StartNewRun;
    /// ConfirmEraseRun then finds no run to erase and calls back at once, so no dialog appears.
    /// </summary>
    public void ContinueRun(RunType runType, string sharecode = "", Action onRunLoaded = null)
    {
        if (!saveManager.HasRun(runType, sharecode))
        {
            StartNewRun(runType, sharecode);
        }
        else
        {
            StartGame(runType, sharecode, onRunLoaded);
        }
    }
    
    /// <summary>
    /// Makes the run active and loads its story, then refuses to start if the run's conditions
    /// enable Hellforged and that DLC is not installed.
    /// </summary>
    public void StartGame(RunType runType, string sharecode, Action onRunLoaded = null)
    {
        saveManager.SetActiveRunType(runType);
        saveManager.SetActiveSharecode(sharecode);
        saveManager.StoryManager.LoadCurrent();
        if(saveManager.GetStartingConditions().EnabledDlcs.Contains(DLC.Hellforged) && !saveManager.IsDlcInstalled(DLC.Hellforged))
        {
            screenManager.ShowNotificationDialog("Locked_Requires_DLC_Hellforged".Localize(), null);
            Log.Warning(LogGroups.Gameplay, $"Attempt at starting {runType} run with DLC {DLC.Hellforged} when it is not installed.");
            return;
        }

        // Daily runs first fetch the current challenge channel; the run loads only after the
        // channel is stored and pubsub is subscribed.
        if (runType == RunType.Daily)
        {
            bool ignoreNetworkResponse = false;
            Dialog waitingDialog = null;
            // Cancelling the waiting dialog sets the flag, so a late reply only sends the player
            // to the main menu if nothing else is shown.
            screenManager.ShowWaitingDialog("Message_DailyChallenge_Loading".Localize(), (dialog) => waitingDialog = dialog, () => ignoreNetworkResponse = true);
            HadesNetworkCaller.GetCurrentChallengeChannel(
                (channelName) =>
                {
                    if (!ignoreNetworkResponse)
                    {
                        waitingDialog.OrNull()?.Close(false);
                        saveManager.SetPubSubChannel(channelName);
                        SetupPubSub();
                        LoadingScreenAddStartGameTask(runType, sharecode, onRunLoaded, () => OnFailedToLoadSaveGame(runType, sharecode));
                    }
                    else
                    {
                        GoToMainMenuIfNecessaryOnNetworkErrorOrCancel();
                    }
                },
                (error) =>
                {
                    if (!ignoreNetworkResponse)
                    {
                        waitingDialog.OrNull()?.Close(false);
                        var errorKey = error.GetResponseLocalizationKey("Message_ChallengeLoadFailed");
                        screenManager.ShowNotificationDialog(errorKey.Localize(), () => GoToMainMenuIfNecessaryOnNetworkErrorOrCancel());
                        return;
                    }
                    GoToMainMenuIfNecessaryOnNetworkErrorOrCancel();
                },
                true, 
                !PreferencesManager.Instance.CrossNetworkPlayEnabled || !_lastCrossPlayPermissionCheck.HasPrivilege, saveManager.IsDlcAvailableWhenStartingRun(DLC.Hellforged));
        }
        else
        {
            // Other run types subscribe to pubsub right away; SetupPubSub does nothing unless a
            // channel is stored and the run type is Daily, Matchmaker or Share.
            SetupPubSub();
            LoadingScreenAddStartGameTask(runType, sharecode, onRunLoaded, () => OnFailedToLoadSaveGame(runType, sharecode));
        }
    }

    /// <summary>
    /// Reports the failed load as a save-file error and falls back to the main menu if no full
    /// screen is shown.
    /// </summary>
    private void OnFailedToLoadSaveGame(RunType runType, string sharecode)
    {
        SaveManager.LogFileIOError(new Exception($"Failed to load {runType}-{sharecode}"), "SaveManager_SaveErrorText");
        GoToMainMenuIfNecessaryOnNetworkErrorOrCancel();
    }

    /// <summary>
    /// Abandons the current run without ending it as a game over: presence is sent as Leave, the
    /// presence leaderboard is cleared and the run is saved.
    /// </summary>
    public void LeaveGame()
    {
        // If we are in battle and have not started - we can just purge the battle
        bool isAbandonNonCombat = saveManager.IsBattleMode() && saveManager.GetGameSequence() != SaveData.GameSequence.InBattle;
        battleModeManager.ResetBattleMode(1);

        DeleteMultiplayerActivity(saveManager.GetRunType());
        pubsubManager.UpdatePresence(new PubSubPresence() { Event = PubSubPresence.PresenceEvent.Leave, IsAbandonNonCombat = isAbandonNonCombat });
        pubsubManager.PresenceLeaderboard.ResetPresences();
        saveManager.CopyDeterminismLogToLuigi();

        // Outside battle the whole run is saved; inside battle only the run time is saved before
        // its accumulator is reset.
        if (saveManager.GetGameSequence() != SaveData.GameSequence.InBattle)
        {
            saveManager.Save(true);
        }
        else
        {
            SaveAndResetRunTimeAccumulator();
        }
    }
    
    /// <summary>
    /// Tells EndGame why a battle-mode run ended; both battle-mode reasons count as a victory.
    /// </summary>
    public enum EndGameReason
    {
        None,
        BattleModeVictory,
        BattleModeLastAlive
    }

    /// <summary>
    /// Closes a live run: records a battle loss if in battle, saves, marks GameOver, updates stats
    /// and presence, sends results, then either resets straight away or shows the game-over flow.
    /// </summary>
    public void EndGame(EndGameReason endGameReason = EndGameReason.None)
    {
        // A run that is already dead has ended, so a second call does nothing.
        if (!saveManager.IsAlive())
        {
            return;
        }

        // If player abandons run and restarts in very quick succession, run end can call before run start, we need to cover that case.
        if(saveManager.GetGameSequence() == SaveData.GameSequence.Initial)
        {
            Debug.LogWarning("Aborting EndGame because we just restarted the run.");
            return;
        }

        var wasInBattle = false;
        var currentBattleModeLevel = battleModeManager.BattleModeLevelIndex;
        if (saveManager.GetGameSequence() == SaveData.GameSequence.InBattle)
        {
            wasInBattle = true;
            saveManager.BattleLost();
        }

        var victory = saveManager.IsVictorious() || endGameReason == EndGameReason.BattleModeVictory || endGameReason == EndGameReason.BattleModeLastAlive;
        // A full victory or a battle-mode victory is reported as battle index 99; otherwise the
        // current distance is used, e.g. LastAlive at distance 3 gives a victory at index 3.
        var successfulBattleIndex = saveManager.IsVictorious() || endGameReason == EndGameReason.BattleModeVictory ? 99 : saveManager.GetCurrentDistance();

        saveManager.Save(true);
        saveManager.ResetRunTimeAccumulator();
        saveManager.SetGameSequence(SaveData.GameSequence.GameOver);

        var isBattleMode = saveManager.IsBattleMode();

        UpdateEndGameRunStats(victory);

        var currentRunType = saveManager.GetRunType();
        DeleteMultiplayerActivity(currentRunType);

        saveManager.TrackRunResults();

        // Filled in only by the SendToNetwork failure callback; ShowNotification receives its
        // value at the moment it is called, so it is non-null only if that callback has already
        // run.
        string notification = null;

        saveManager.SendToNetwork(onFailure: (error, errorCode) =>
        {
            if (errorCode == RunHistory.ErrorCode.FailedToSaveRun)
            {
                notification = RunTypeUtil.IsMultiplayer(currentRunType) ? "Message_RunHistoryMultiplayerSaveFailed".Localize() : "Message_RunHistorySaveFailed".Localize();
                notification += Environment.NewLine + string.Format("Message_ErrorCode".Localize(), RunHistory.LastError.lastError.loc.ToString());
            }
        });

        // A loss outside battle mode and outside a battle at distance 0, e.g. quitting from the
        // first map, discards the run instead of showing game over; battle mode does the same when
        // its level index is 0 or below.
        bool startAnotherRun = !isBattleMode && !wasInBattle && successfulBattleIndex == 0 && !victory;
        bool battleModeFirstLoss = isBattleMode && currentBattleModeLevel <= 0;

        if (startAnotherRun || battleModeFirstLoss)
        {

            battleModeManager.ResetBattleMode(1);

            saveManager.SetFtueScenarioSeenIfAdvanced();
            // Read before ResetSave, which would clear it; a non-null ID sends the player back to
            // that challenge's details instead of the main menu.
            var currentChallengeId = saveManager.GetChallengeOrShareId();
            pubsubManager.UpdatePresence(new PubSubPresence() { Event = PubSubPresence.PresenceEvent.Leave });
            saveManager.TrackClassDefeat();
            saveManager.ResetSave();

            ShowNotification(notification, () =>
            {
                if (currentChallengeId != null)
                {
                    screenManager.ShowChallengeDetailsScreen((screen) => (screen as ChallengeDetailsScreen).FetchChallenge(currentRunType, currentChallengeId));
                }
                else
                {
                    screenManager.ShowScreen(ScreenName.MainMenu);
                }
            });
        }
        else
        {
            pubsubManager.UpdatePresence(new PubSubPresence()
            {
                Event = PubSubPresence.PresenceEvent.GameOver,
                BattleIndex = successfulBattleIndex,
                IsVictorious = victory,
                TrainHP = saveManager.GetTowerHP(),
                MaxTrainHP = saveManager.GetMaxTowerHP(),
                Score = saveManager.GetScore(),
                IsAbandonNonCombat = isBattleMode && !wasInBattle
            });

            saveManager.AnalyticsTrackRunEnd(victory, wasInBattle);
            saveManager.CopyDeterminismLogToLuigi();

            // Battle mode shows the map and then the ranked game-over screen; a first Class
            // victory at ascension 25 or higher shows the credits once before game over.
            ShowNotification(notification, () =>
            {
                if (isBattleMode)
                {
                    screenManager.ShowScreen(ScreenName.Map, _ =>
                    {
                        screenManager.ShowScreen(ScreenName.RankedGameOver, screen => (screen as RankedGameOverScreen).AddFinishCallback(FinishRun));
                    });
                }
                else if (victory && currentRunType == RunType.Class && saveManager.GetAscensionLevel() >= 25 && !saveManager.HasSeenOneTimeMessage(OneTimeMessage.Credits))
                {
                    saveManager.MarkOneTimeMessageComplete(OneTimeMessage.Credits);
                    screenManager.ShowScreen(ScreenName.Credits, screen => (screen as CreditsScreen).SetCreditsCompletedAction(() => { HandleGameOver(!victory && !wasInBattle); }));
                }
                else
                {
                    HandleGameOver(!victory && !wasInBattle);
                }
            });
        }
    }

    /// <summary>
    /// Shows the notification and runs onComplete when it closes; with no notification onComplete
    /// runs immediately.
    /// </summary>
    private void ShowNotification(string notification, Action onComplete)
    {
        if (notification != null)
        {
            screenManager.ShowNotificationDialog(notification, onComplete);
        }
        else
        {
            onComplete?.Invoke();
        }
    }

    /// <summary>
    /// The lose stinger plays only when runAborted is true, i.e. a non-victory that ended outside
    /// battle.
    /// </summary>
    private void HandleGameOver(bool runAborted)
    {
        if (runAborted)
        {
            soundManager.PlaySfx("BattleLoseStinger", AudioSfxPriority.Normal, true);
        }

        screenManager.ShowScreen(ScreenName.GameOver, screen => (screen as GameOverScreen).AddFinishCallback(FinishRun));
        // When the game-over screen completes, FinishGameOver stops the battle-end sounds.
        screenManager.OnScreenCompleted(ScreenName.GameOver, screen => FinishGameOver());
    }

    private void FinishGameOver()
    {
        soundManager.StopAllSfxByTag("battle_end");
    }

    /// <summary>
    /// Called by the game-over screens when they finish; it closes the run in the save and resets
    /// battle mode to scalar 1.
    /// </summary>
    public void FinishRun()
    {
        saveManager.FinishRun();
        battleModeManager.ResetBattleMode(1);
    }
    
    /// <summary>
    /// After confirmation, resets the save for the challenge's sharecode or ID; daily runs also
    /// record the challenge start time; the run starts only if SetChallenge accepts the data.
    /// </summary>
    public void StartChallengeRun(RunType challengeType, ChallengeData challengeData)
    {
        ConfirmEraseRun(challengeType, challengeData.GetSharecodeOrID(), () =>
        {
            saveManager.TrackClassDefeat();
            saveManager.ResetSave(challengeType, challengeData.GetSharecodeOrID());

            if (challengeType == RunType.Daily)
            {
                saveManager.SetDailyChallengeStartDate(challengeData.GetStartTime());
            }
            
            if (saveManager.SetChallenge(challengeData, challengeType))
            {
                AnalyticsTrackRunStart(saveManager);
                StartGame(challengeType, challengeData.GetSharecodeOrID());
            }
            else
            {
                screenManager.ShowNotificationDialog("Message_ChallengeLoadFailed".Localize());
            }
        });
    }

    /// <summary>
    /// Queues the class-asset load and then picks the entry screen from the saved sequence: Game
    /// for a battle, BattleIntro (after its own asset load) for an intro, GameOver for a dead run,
    /// else the map.
    /// </summary>
    private void LoadingScreenAddStartGameTask(RunType runType, string sharecode, Action onRunLoaded, Action onFailed)
    {
        // The rich-presence dispatch is appended to any caller callback; combining with a null
        // delegate yields just the dispatch.
        onRunLoaded += () => saveManager.manualRichPresenceUpdateSignal?.Dispatch();
        LoadingScreen.AddTask(new LoadClassAssets(LoadingScreen.DisplayStyle.FullScreen, () =>
        {
            runStartedSignal?.Dispatch(saveManager.GetRunType());
            saveManager.RestartRunTimeAccumulator();
            AddMultiplayerActivity(runType, sharecode);

            if (saveManager.IsInBattle())
            {
                // Each branch that loads from disk routes a failed load to onFailed and invokes
                // onRunLoaded only when the target screen activates.
                saveManager.StartLoad(runType, sharecode, (bool success) =>
                {
                    if (success)
                    {
                        screenManager.OnScreenActivated(ScreenName.Game, _ => onRunLoaded?.Invoke());
                        screenManager.ShowScreen(ScreenName.Game);
                    }
                    else
                    {
                        onFailed?.Invoke();
                    }
                });
            }
            else if (saveManager.IsInBattleIntro())
            {
                saveManager.StartLoad(runType, sharecode, (bool success) =>
                {
                    if (success)
                    {
                        LoadingScreen.AddTask(new LoadBattleIntroAssets(saveManager.GetCurrentScenarioData(), LoadingScreen.DisplayStyle.FullScreen, () =>
                        {
                            screenManager.OnScreenActivated(ScreenName.BattleIntro, _ => onRunLoaded?.Invoke());
                            screenManager.ShowScreen(ScreenName.BattleIntro);
                        }));
                    }
                    else
                    {
                        onFailed?.Invoke();
                    }
                });
            }
            else if (!saveManager.IsAlive())
            {
                screenManager.ShowScreen(ScreenName.GameOver, screen => (screen as GameOverScreen).AddFinishCallback(FinishRun));
                screenManager.OnScreenCompleted(ScreenName.GameOver, screen => FinishGameOver());
            }
            else
            {
                void goToMap()
                {
                    screenManager.OnScreenActivated(ScreenName.Map, _ => onRunLoaded?.Invoke());
                    screenManager.ShowScreen(ScreenName.Map);
                }

                // An Initial sequence is a run just set up in memory, so it goes to the map without
                // loading from disk.
                if (saveManager.GetGameSequence() != SaveData.GameSequence.Initial)
                {
                    saveManager.StartLoad(runType, sharecode, (bool success) =>
                    {
                        if (success)
                        {
                            goToMap();
                        }
                        else
                        {
                            onFailed?.Invoke();
                        }
                    });
                }
                else
                {
                    goToMap();
                }
            }
        }));
    }

    /// <summary>
    /// Runs its checks in order (multiplayer privilege, the cross-network preference, the platform
    /// cross-play check, non-cosmetic mods), and each failure shows a message and stops before any
    /// run is erased.
    /// </summary>
    public async void StartHellRoyaleRun(bool isQuickRestart = false)
    {
        //First Check if Battle Mode is Netowrk Available
        bool multiplayerAllowed = await CheckIfMultiplayerAllowed();
        if (!multiplayerAllowed)
        {
            return;
        }

        //We can't allow Cross Network Play, but we should always be able to select the same network
        if (!PreferencesManager.Instance.CrossNetworkPlayEnabled)
        {
            screenManager.ShowNotificationDialog("Message_CrossPlayWarning_ModeUnavailable".Localize(), () => { GoToMainMenuIfNecessaryOnNetworkErrorOrCancel(); });
            return;
        }

        await CheckIfCrossPlayAllowed(showUiIfNotAllowed: true);
        if (!_lastCrossPlayPermissionCheck.HasPrivilege)
        {
            screenManager.ShowNotificationDialog(_lastCrossPlayPermissionCheck.DenyReasonPreLocalized, () => { GoToMainMenuIfNecessaryOnNetworkErrorOrCancel(); });
            return;
        }

        if (AppManager.PlatformServices.AreAnyModsNonCosmetic())
        {
            screenManager.ShowNotificationDialog("Message_ModWarning_ModeUnavailable".Localize(), () => { GoToMainMenuIfNecessaryOnNetworkErrorOrCancel(); });
            return;
        }

        ConfirmEraseRun(RunType.Matchmaker, string.Empty, () =>
        {
            BattleStartData battleStartData = new BattleStartData();
            battleStartData.Initialize(saveManager.GetBalanceData(), null, saveManager.IsDlcAvailableWhenStartingRun(DLC.Hellforged));
            // On a quick restart, presence Leave must complete before joining a new match.
            if (isQuickRestart)
            {
                pubsubManager.UpdatePresence(new PubSubPresence() { Event = PubSubPresence.PresenceEvent.Leave }, (result) =>
                {
                    JoinBattleChallenge(battleStartData);
                });
            }
            else
            {
                JoinBattleChallenge(battleStartData);
            }
        });
    }

    /// <summary>
    /// Shows a modal matchmaking dialog with no buttons, then joins a battle challenge; results
    /// only apply if the player is still on the main menu or its multiplayer options dialog.
    /// </summary>
    private void JoinBattleChallenge(BattleStartData battleStartData)
    {
        Dialog waitingDialog = null;
        showMatchmakingDialog = true;
        screenManager.ShowDialog(new Dialog.Data
        {
            content = "Message_BattleMode_Matchmaking".Localize(),
            hideAllButtons = true,
            allowKeyToClose = false,
            dialogInstantiated = (dialog) =>
            {
                waitingDialog = dialog;
                if (showMatchmakingDialog)
                {
                    // The dialog may be created after the network reply; if an error already
                    // cleared the flag it closes at once instead of spinning.
                    waitingDialog.OrNull()?.SetWaiting(true);
                }
                else
                {
                    waitingDialog.OrNull()?.Close(false);
                }
            },
        });

        HadesNetworkCaller.JoinBattleChallenge(battleStartData,
        (challengeData) =>
        {
            waitingDialog.OrNull()?.Close(false);
            waitingDialog.OrNull()?.SetWaiting(false);
            if (IsMultiplayerOptionsDialogOpen() || screenManager.GetScreenActive(ScreenName.MainMenu))
            {
                SetBattleChallenge(challengeData, RunType.Matchmaker);
            }
        },
        (error) =>
        {
            showMatchmakingDialog = false;
            waitingDialog.OrNull()?.Close(false);
            waitingDialog.OrNull()?.SetWaiting(false);
            if (IsMultiplayerOptionsDialogOpen() || screenManager.GetScreenActive(ScreenName.MainMenu))
            {
                var errorKey = error.GetResponseLocalizationKey("Message_ChallengeLoadFailed");
                screenManager.ShowNotificationDialog(errorKey.Localize());
            }
        }, forceRequest: true);
    }

    /// <summary>
    /// True only when the main menu screen exists and reports its multiplayer options dialog open.
    /// </summary>
    private bool IsMultiplayerOptionsDialogOpen()
    {
        var mainMenu = screenManager.GetScreen(ScreenName.MainMenu) as MainMenuScreen;
        return mainMenu != null && mainMenu.IsMultiplayerOptionsDialogOpen();
    }

    /// <summary>
    /// After confirmation, joins the sharecode battle; success or error only applies while
    /// ChallengeDetails is still active.
    /// </summary>
    public void StartSharecodeBattleRun(ChallengeData challengeData)
    {
        ConfirmEraseRun(RunType.Share, challengeData.GetSharecodeOrID(), () =>
        {
            BattleStartData battleStartData = new BattleStartData();
            battleStartData.Initialize(saveManager.GetBalanceData(), challengeData.GetSharecodeOrID());

            HadesNetworkCaller.JoinSharecodeBattleChallenge(battleStartData,
            (updatedData) =>  
            {
                if (screenManager.GetScreenActive(ScreenName.ChallengeDetails))
                {
                    SetBattleChallenge(updatedData, RunType.Share);
                }
            },
            (error) =>
            {
                if (screenManager.GetScreenActive(ScreenName.ChallengeDetails))
                {
                    if (error.HasChallengeStartTimePassed())
                    {
                        screenManager.ShowNotificationDialog("Message_BattleAlreadyStarted".Localize());
                    }
                    else
                    {
                        // A start time that has passed gets its own message; otherwise an invalid
                        // game version asks for an update and anything else is a generic load
                        // failure.
                        var errorKey = error.IsInvalidGameVersionError() ? "Message_UpdateRequired" : "Message_ChallengeLoadFailed";
                        screenManager.ShowNotificationDialog(errorKey.Localize());
                    }
                }
            }, forceRequest: true);
        });
    }

    /// <summary>
    /// Uploads the starting conditions as a share code and opens the resulting challenge;
    /// cross-play checks come first, and each early exit calls errorCallback.
    /// </summary>
    public async void SubmitShareChallenge(StartingConditions startingConditions, string sourceRunId = null, Action successCallback = null, Action errorCallback = null)
    {
        Log.Debug(LogGroups.Network, $"Submitting challenge: {startingConditions} [{sourceRunId}]");

        if (!PreferencesManager.Instance.CrossNetworkPlayEnabled)
        {
            screenManager.ShowNotificationDialog("Message_CrossPlayWarning_ModeUnavailable".Localize(), () => { GoToMainMenuIfNecessaryOnNetworkErrorOrCancel(); });
            errorCallback?.Invoke();
            return;
        }
        
        await CheckIfCrossPlayAllowed(showUiIfNotAllowed: true);
        if (!_lastCrossPlayPermissionCheck.HasPrivilege)
        {
            screenManager.ShowNotificationDialog(_lastCrossPlayPermissionCheck.DenyReasonPreLocalized, () => { GoToMainMenuIfNecessaryOnNetworkErrorOrCancel(); });
            errorCallback?.Invoke();
            return;
        }

        var shareCodeData = ScriptableObject.CreateInstance<ShareCodeData>();
        shareCodeData.Initialize(saveManager.GetAnalyticsUserId(), saveManager.GetAnalyticsUserFriendlyName(), sourceRunId, startingConditions);

        bool ignoreNetworkResponse = false;
        Dialog waitingDialog = null;
        // Cancelling the wait both ignores the reply and reports failure through errorCallback.
        screenManager.ShowWaitingDialog("Message_CustomChallenge_Loading".Localize(), (dialog) => waitingDialog = dialog, 
        () => 
        {
            ignoreNetworkResponse = true;
            errorCallback?.Invoke();
        });

        HadesNetworkCaller.SaveShareCodeData(shareCodeData,
        (challengeData) =>
        {
            if (!ignoreNetworkResponse)
            {
                // The challenge is only shown if the player is still on ChallengeDetails, or on
                // RunSummary when sharing from a past run.
                if (screenManager.GetScreenActive(ScreenName.ChallengeDetails) ||
                    (sourceRunId != null && screenManager.GetScreenActive(ScreenName.RunSummary)))
                {
                    waitingDialog.OrNull()?.Close(false);
                    successCallback?.Invoke();
                    screenManager.ShowChallengeDetailsScreen((screen) => (screen as ChallengeDetailsScreen).SetChallenge(RunType.Share, challengeData));
                }
            }
        },
        (error) =>
        {
            if (screenManager.GetScreenActive(ScreenName.ChallengeDetails) ||
                (sourceRunId != null && screenManager.GetScreenActive(ScreenName.RunSummary)))
            {
                waitingDialog.OrNull()?.Close(false);
                var errorKey = error.GetResponseLocalizationKey("Message_ChallengeSaveFailed");
                screenManager.ShowNotificationDialog(errorKey.Localize(), errorCallback);
            }
        }, true);
    }

    /// <summary>
    /// Sets the active run type first so HasRun and the win-streak lookup refer to the run being
    /// started; a confirmation is only asked when such a run exists and the type is neither
    /// Matchmaker nor Daily.
    /// </summary>
    private void ConfirmEraseRun(RunType runType, string sharecode, Action callback, bool isQuickRestart = false)
    {
        saveManager.SetActiveRunType(runType);

        bool isRestartingExistingRun = saveManager.HasRun(runType, sharecode);
        if (isRestartingExistingRun && runType != RunType.Matchmaker && runType != RunType.Daily)
        {
            if (runType == RunType.Share)
            {
                // Sharecode runs upload their current state before erasing; the dialog stays open
                // with a spinner until the upload finishes.
                screenManager.ShowDialog(new Dialog.Data
                {
                    content = confirmAbandonSharecodeRunKey.Localize(),
                    button1Text = "DialogConfirmation_Button1".Localize(),
                    button2Text = "DialogConfirmation_Button2".Localize(),
                    closeAutomatically = false,
                    dialogInstantiated = (dialog) => confirmAbandonRunDialog = dialog,
                    callback1 = () =>
                    {
                        confirmAbandonRunDialog?.SetWaiting(true);
                        saveManager.SendToNetwork((json) =>
                        {
                            confirmAbandonRunDialog?.SetWaiting(false);
                            confirmAbandonRunDialog?.Close(false);
                            EraseRun(callback);
                        },
                        (error, errorCode) =>
                        {
                            confirmAbandonRunDialog?.SetWaiting(false);
                            confirmAbandonRunDialog?.Close(false);
                            HandleNetworkError(error, callback);
                        });
                    },
                    callback2 = () =>
                    {
                        confirmAbandonRunDialog?.Close(false);
                    },
                });
            }
            else
            {
                string localizedMessage;
                bool messageIsWarning = false;

                // Only QuickRestart passes isQuickRestart, which picks the quick-restart texts and
                // shows the dialog as a warning.
                if (isQuickRestart)
                {
                    localizedMessage = LocalizeConfirmationMessageWithWinstreak(confirmAbandonQuickRestartKey, confirmAbandonQuickRestartWinStreakKey);
                    messageIsWarning = true;
                }
                else
                {
                    localizedMessage = LocalizeConfirmationMessageWithWinstreak(confirmAbandonRunKey, confirmAbandonRunWinStreakKey);
                }
                
                screenManager.ShowConfirmationDialog(localizedMessage, () =>
                {
                    EraseRun(callback);
                }, null, Dialog.Anchor.Center, messageIsWarning);
            }
        }
        else
        {
            callback?.Invoke();
        }
    }

    /// <summary>
    /// Uses the plural win-streak text when the active run type has a streak, e.g. length 3 formats
    /// the streak key with 3; a null or zero streak uses the plain key.
    /// </summary>
    public string LocalizeConfirmationMessageWithWinstreak(string confirmationKey, string confirmationKeyWithWinstreak)
    {
        var winstreak = saveManager.GetWinStreakDataForActiveRunType();
        if (winstreak != null && winstreak.length > 0)
        {
            return LocalizationUtil.LocalizeWithNumberPlural(confirmationKeyWithWinstreak, winstreak.length);
        }
        return confirmationKey.Localize();
    }
    
    /// <summary>
    /// Restarts a live run in place: ends the current one as GameOver, then inside one loading task
    /// resets the save, reapplies the starting conditions and starts the game again.
    /// </summary>
    public void QuickRestart(RunType runType, string currentChallengeId, StartingConditions startingConditions, Action confirmationCallback = null)
    {
        if (!saveManager.IsAlive())
        {
            Debug.LogWarning("Aborting quick restart because the run is already over.");
            return;
        }
        ConfirmEraseRun(runType, currentChallengeId, () =>
        {
            confirmationCallback?.Invoke();

            // Checked again because the run may end while the confirmation dialog is open.
            if (!saveManager.IsAlive())
            {
                Debug.LogWarning("Aborting quick restart because the run is already over.");
                return;
            }

            saveManager.SetGameSequence(SaveData.GameSequence.GameOver);
            saveManager.SendToNetwork(onFailure: null);

            LoadingScreen.AddTask(new LoadInstantly(LoadingScreen.DisplayStyle.FullScreen, () =>
            {
                // The run-opening and reward screens are turned off before the save is reset under
                // them.
                screenManager.SetScreenActive(ScreenName.RunOpening, false);
                screenManager.SetScreenActive(ScreenName.Reward, false);
                saveManager.TrackClassDefeat();
                saveManager.ResetSave(runType, currentChallengeId);
                saveManager.LoadClassesFromStartingConditions(startingConditions);
                saveManager.SetAscensionLevel(startingConditions.AscensionLevel);
                saveManager.SetSpChallenge(startingConditions.SpChallengeId);
                saveManager.SetRunDLCs(startingConditions.EnabledDlcs);
                
                // Only Custom runs reapply mutators on a quick restart.
                if (runType == RunType.Custom)
                {
                    saveManager.AddMutatorsById(startingConditions.Mutators);
                }
                saveManager.SetupRun();
                AnalyticsTrackRunStart(saveManager);
                // After the new run loads, the champion upgrade scene is unloaded and the minimap
                // is reset, since those are not reloaded by the restart.
                StartGame(runType, currentChallengeId, () =>
                {
                    screenManager.UnloadScene(ScreenName.ChampionUpgrade);
                    (screenManager.GetScreen(ScreenName.Minimap) as MinimapScreen)?.Reset();
                });
            }, false));
        }, isQuickRestart: true);
    }
    
    /// <summary>
    /// Pending unlocks are fetched and cleared in one call and then filtered to allowedFeatures; if
    /// none remain, callback runs at once, otherwise it runs when the unlock screen completes.
    /// </summary>
    public void TryShowPendingUnlocks(Action callback = null, List<MetagameSaveData.UnlockedFeature> allowedFeatures = null)
    {
        if (saveManager.HasPendingUnlocks())
        {
            List<MetagameSaveData.UnlockedFeatureData> unlocksToShow = saveManager.GetAndClearPendingUnlocks();
            
            if (allowedFeatures != null)
            {
                unlocksToShow.RemoveAll((u) => !allowedFeatures.Contains(u.feature));
            }

            if (unlocksToShow.Count == 0)
            {
                callback?.Invoke();
                return;
            }

            var unlockItems = UnlockScreen.GetFeatureUnlockItems(saveManager.GetAllGameData(), unlocksToShow);
            screenManager.ShowScreen(ScreenName.Unlock, (screen) => (screen as UnlockScreen).SetUnlockedItems(unlockItems));

            if (callback != null)
            {
                screenManager.OnScreenCompleted(ScreenName.Unlock, _ => callback());
            }
        }
        else
        {
            callback?.Invoke();
        }
    }

    //Set static field on AppManager used later in the Loop
	public void ReceiveDeepLinkData(DeepLinkData deepLinkData)
	{
        AppManager.DeepLinkData = deepLinkData;
    }

    /// <summary>
    /// A stored link waits across frames until the main menu has been shown, no token request is
    /// running, no loading task is working and the user's save is loaded; it is cleared only after
    /// it has been handled.
    /// </summary>
    private void TryToHandleDeeplink()
    {
        if(AppManager.DeepLinkData.LinkType != DeepLinkData.DeepLinkType.Invalid )
        {
            if(!_hasMainMenuEverBeenShown)
            {
                return;
            }

            if(HadesNetworkCaller._tokenRequestInProgress)
            {
                return;
            }

            if(LoadingScreen.IsWorking())
            {
                return;
            }

            //There is a addressable load failure on SaveManager occassionally as it loads. For now guard against null reference as that case needs more addressable work.
            if(saveManager == null || saveManager.UserState != SaveManager.SaveManagerUserState.UserLoaded)
            {
                return;
            }
            
            HandleDeepLinkData(AppManager.DeepLinkData);
            AppManager.ResetDeepLinkData();
        }
    }

    /// <summary>
    /// Dispatches by link type; any other type, Invalid included, is ignored.
    /// </summary>
    private void HandleDeepLinkData(DeepLinkData deepLinkData)
    {
        switch(deepLinkData.LinkType){

            case DeepLinkData.DeepLinkType.Challenge:

                HandleDeepLinkChallengeType(deepLinkData.Sharecode);
                break;

            case DeepLinkData.DeepLinkType.RunResult:

                HandleDeepLinkRunResultType(deepLinkData.RunId);
                break;

            case DeepLinkData.DeepLinkType.Daily:

                HandleDeepLinkDailyType();
                break;

            case DeepLinkData.DeepLinkType.HellRush:

                HandleDeepLinkHellRushType();
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Challenge links get the same multiplayer and cross-play checks as matchmaking; an empty
    /// sharecode does nothing.
    /// </summary>
    private async void HandleDeepLinkChallengeType(string sharecode)
    {
        bool multiplayerAllowed = await CheckIfMultiplayerAllowed();
        if (!multiplayerAllowed)
        {
            return;
        }
        
        if (!PreferencesManager.Instance.CrossNetworkPlayEnabled)
        {
            screenManager.ShowNotificationDialog("Message_CrossPlayWarning_ModeUnavailable".Localize(), () => { GoToMainMenuIfNecessaryOnNetworkErrorOrCancel(); });
            return;
        }

        await CheckIfCrossPlayAllowed(showUiIfNotAllowed: true);
        if (!_lastCrossPlayPermissionCheck.HasPrivilege)
        {
            screenManager.ShowNotificationDialog(_lastCrossPlayPermissionCheck.DenyReasonPreLocalized, () => { GoToMainMenuIfNecessaryOnNetworkErrorOrCancel(); });
            return;
        }

        if (!string.IsNullOrEmpty(sharecode))
        {
            // During gameplay the player must confirm, and then the run is left before the shared
            // run is shown.
            if (screenManager.IsGameplayScreenActive())
            {
                var warningMessage = GenerateDeepLinkWarningMessage(String.Format(confirmFollowDeepLinkChallengeKey.Localize(), sharecode));
                screenManager.ShowConfirmationDialog(warningMessage, () =>
                {
                    LeaveGame();
                    ShowSharedRunDetails(sharecode);
                });
            }
            else
            {
                ShowSharedRunDetails(sharecode);
            }
        }
    }

    /// <summary>
    /// Opens the summary of a past run, leaving any current run only after confirmation; an empty
    /// ID does nothing.
    /// </summary>
    private void HandleDeepLinkRunResultType(string runId)
    {
        if (!string.IsNullOrEmpty(runId))
        {
            if (screenManager.IsGameplayScreenActive())
            {
                var warningMessage = GenerateDeepLinkWarningMessage(confirmFollowDeepLinkRunResultKey.Localize());
                screenManager.ShowConfirmationDialog(warningMessage, () =>
                {
                    LeaveGame();
                    ShowRunSummary(runId);
                });
            }
            else
            {
                ShowRunSummary(runId);
            }
        }
    }

    /// <summary>
    /// The cross-play check runs without platform UI; its result is stored for the daily start
    /// request, and the details open even when it is denied.
    /// </summary>
    private async void HandleDeepLinkDailyType()
    {
        var multiplayerAllowed = await CheckIfMultiplayerAllowed();
        if (multiplayerAllowed)
        {
            await CheckIfCrossPlayAllowed(showUiIfNotAllowed: false);

            if (screenManager.IsGameplayScreenActive())
            {
                var warningMessage = GenerateDeepLinkWarningMessage(confirmFollowDeepLinkDailyKey.Localize());
                screenManager.ShowConfirmationDialog(warningMessage, () =>
                {
                    LeaveGame();
                    ShowDailyChallengeDetails();
                });
            }
            else
            {
                ShowDailyChallengeDetails();
            }
        }
    }

    /// <summary>
    /// From gameplay, the run is left and the main menu shown before matchmaking starts, since
    /// JoinBattleChallenge only applies results while the main menu is active.
    /// </summary>
    private void HandleDeepLinkHellRushType()
    {
        if (screenManager.IsGameplayScreenActive())
        {
            var warningMessage = GenerateDeepLinkWarningMessage(confirmFollowDeepLinkHellRushKey.Localize());
            screenManager.ShowConfirmationDialog(warningMessage, () => 
            {
                LeaveGame();
                screenManager.ShowScreen(ScreenName.MainMenu, screen => StartHellRoyaleRun());
            });
        }
        else
        {
            StartHellRoyaleRun();
        }
    }
    
    /// <summary>
    /// Shows the platform's deny reason only when one is given; the privilege flag is returned
    /// either way.
    /// </summary>
    private async Task<bool> CheckIfMultiplayerAllowed()
    {
        var checkResult = await AppManager.PlatformServices.IsMultiplayerAllowed();
        if (!checkResult.HasPrivilege && !string.IsNullOrEmpty(checkResult.DenyReasonPreLocalized))
        {
            screenManager.ShowNotificationDialog(checkResult.DenyReasonPreLocalized, () => { GoToMainMenuIfNecessaryOnNetworkErrorOrCancel(); });
        }

        return checkResult.HasPrivilege;
    }

    /// <summary>
    /// Stores the result in _lastCrossPlayPermissionCheck, which the callers read after awaiting.
    /// </summary>
    private async Task CheckIfCrossPlayAllowed(bool showUiIfNotAllowed)
    {
        _lastCrossPlayPermissionCheck = await AppManager.PlatformServices.IsCrossPlayAllowed(showUiIfNotAllowed);             
    }
    
    /// <summary>
    /// Lets other code set the stored cross-play result that daily starts and multiplayer flows
    /// read.
    /// </summary>
    public void SetLastCrossPlayCheckResult(PermissionCheckResult checkResult)
    {
        _lastCrossPlayPermissionCheck = checkResult;
    }

    /// <summary>
    /// Fetches a shared run by sharecode and shows its challenge details, reusing ChallengeDetails
    /// if it is already active so it updates in place.
    /// </summary>
    private void ShowSharedRunDetails(string sharecode)
    {
        bool ignoreNetworkResponse = false;
        Dialog waitingDialog = null;
        screenManager.ShowWaitingDialog("Message_CustomChallenge_Loading".Localize(), (dialog) => waitingDialog = dialog, () => ignoreNetworkResponse = true);
        HadesNetworkCaller.GetSharedRun(sharecode,
        (challengeData) =>
        {
            if (!ignoreNetworkResponse)
            {
                waitingDialog.OrNull()?.Close(false);
                if (challengeData != null)
                {
                    // A challenge that needs Hellforged cannot be opened without the DLC
                    // installed; the player falls back to the main menu if nothing else is shown.
                    if (challengeData.GetStartingConditions().EnabledDlcs.Contains(DLC.Hellforged) && !saveManager.IsDlcInstalled(DLC.Hellforged))
                    {
                        screenManager.ShowNotificationDialog("Message_Challenge_DLC_Hellforged_Required".Localize(), 
                            GoToMainMenuIfNecessaryOnNetworkErrorOrCancel);
                        return;
                    }
                    
                    if (screenManager.GetScreenActive(ScreenName.ChallengeDetails))
                    {
                        (screenManager.GetScreen(ScreenName.ChallengeDetails) as ChallengeDetailsScreen).SetChallenge(RunType.Share, challengeData);
                    }
                    else
                    {
                        screenManager.ShowChallengeDetailsScreen((screen) => (screen as ChallengeDetailsScreen).SetChallenge(RunType.Share, challengeData));
                    }
                }
            }
            else
            {
                GoToMainMenuIfNecessaryOnNetworkErrorOrCancel();
            }
        },
        (error) =>
        {
            if (!ignoreNetworkResponse)
            {
                waitingDialog.OrNull()?.Close(false);
                // With no response key, a not-found error gets its own message and every other
                // error the generic load failure.
                var errorKey = error.GetResponseLocalizationKey();
                if (errorKey == null)
                {
                    if (error.IsDataNotFound())
                    {
                        errorKey = "Message_ChallengeNotFound";
                    }
                    else
                    {
                        errorKey = "Message_ChallengeLoadFailed";
                    }
                }

                screenManager.ShowNotificationDialog(errorKey.Localize(), () => GoToMainMenuIfNecessaryOnNetworkErrorOrCancel());
            }
            else
            {
                GoToMainMenuIfNecessaryOnNetworkErrorOrCancel();
            }
        }, forceRequest: true);
    }

    /// <summary>
    /// Uses a dialog with a Cancel button instead of ShowWaitingDialog; cancelling only sets the
    /// ignore flag, and a late reply then falls back to the main menu if needed.
    /// </summary>
    public void ShowDailyChallengeDetails()
    {
        bool ignoreNetworkResponse = false;
        Dialog waitingDialog = null;
        screenManager.ShowDialog(new Dialog.Data
        {
            content = "Message_DailyChallenge_Loading".Localize(),
            button1Text = "Cancel".Localize(),
            allowKeyToClose = false,
            dialogInstantiated = (dialog) => waitingDialog = dialog,
            callback1 = () => ignoreNetworkResponse = true
        });

        HadesNetworkCaller.GetCurrentChallenge(
        (challengeData) =>
        {
            if (!ignoreNetworkResponse)
            {
                waitingDialog.OrNull()?.Close(false);
                if (challengeData != null)
                {
                    screenManager.ShowChallengeDetailsScreen((screen) =>(screen as ChallengeDetailsScreen).SetChallenge(RunType.Daily, challengeData));
                }
            }
            else
            {
                GoToMainMenuIfNecessaryOnNetworkErrorOrCancel();
            }
        },
        (error) =>
        {
            if (!ignoreNetworkResponse)
            {
                waitingDialog.OrNull()?.Close(false);
                var errorKey = error.GetResponseLocalizationKey("Message_ChallengeLoadFailed");
                screenManager.ShowNotificationDialog(errorKey.Localize(), () => GoToMainMenuIfNecessaryOnNetworkErrorOrCancel());
            }
            else
            {
                GoToMainMenuIfNecessaryOnNetworkErrorOrCancel();
            }
        }, false, true, saveManager.IsDlcAvailableWhenStartingRun(DLC.Hellforged));
    }

    /// <summary>
    /// Goes to the main menu only when no full screen is on top, so an error never replaces a
    /// screen the player is already on.
    /// </summary>
    private void GoToMainMenuIfNecessaryOnNetworkErrorOrCancel()
    {
        if (screenManager.GetTopFullScreen() == ScreenName.NONE)
        {
            screenManager.ShowScreen(ScreenName.MainMenu);
        }
    }

    /// <summary>
    /// Fetches a run by ID and shows its summary without marking it viewed, reusing the summary
    /// screen when it is already active.
    /// </summary>
    private void ShowRunSummary(string runId)
    {
        bool ignoreNetworkResponse = false;
        Dialog waitingDialog = null;
        screenManager.ShowWaitingDialog("Message_RunSummary_Loading".Localize(), (dialog) => waitingDialog = dialog, () => ignoreNetworkResponse = true);
        HadesNetworkCaller.GetGameRun(runId, (runAggregateData) =>
        {
            if (!ignoreNetworkResponse)
            {
                waitingDialog.OrNull()?.Close(false);

                if (screenManager.GetScreenActive(ScreenName.RunSummary))
                {
                    (screenManager.GetScreen(ScreenName.RunSummary) as RunSummaryScreen).Setup(runAggregateData, () => screenManager.BackToPreviousScreen(new List<ScreenName> { ScreenName.MainMenu }), null);
                }
                else
                {
                    screenManager.ShowScreen(ScreenName.RunSummary, summaryScreen => {
                        RunSummaryScreen summaryScreenTyped = summaryScreen as RunSummaryScreen;
                        summaryScreenTyped.Setup(runAggregateData, () => screenManager.BackToPreviousScreen(new List<ScreenName> { ScreenName.MainMenu }), null);
                    });
                }
            }
            else
            {
                GoToMainMenuIfNecessaryOnNetworkErrorOrCancel();
            }
        },
        (error) =>
        {
            if (!ignoreNetworkResponse)
            {
                waitingDialog.OrNull()?.Close(false);
                var errorKey = error.GetResponseLocalizationKey("Message_RunSummaryLoadFailed");
                screenManager.ShowNotificationDialog(errorKey.Localize(), () => GoToMainMenuIfNecessaryOnNetworkErrorOrCancel());
            }
            else
            {
                GoToMainMenuIfNecessaryOnNetworkErrorOrCancel();
            }
        }, forceRequest: true, autoMarkViewed: false);
    }

    /// <summary>
    /// In battle, a blank line and the leave-battle warning are appended, e.g. the link text
    /// followed by "\n\n" and the warning.
    /// </summary>
    private string GenerateDeepLinkWarningMessage(string message)
    {
        if (saveManager.GetGameSequence() == SaveData.GameSequence.InBattle)
        {
            message += "\n\n";
            message += leaveBattleForDeepLinkWarningKey.Localize();
        }

        return message;
    }

    /// <summary>
    /// Saves only the run time, then resets its accumulator so the same time is not counted twice.
    /// </summary>
    private void SaveAndResetRunTimeAccumulator()
    {
        saveManager.StartSaveRunTimeOnly();
        saveManager.ResetRunTimeAccumulator();
    }

    private void HandleNetworkError(NetworkErrorInformation error, Action callback)
    {
        screenManager.ShowConfirmationDialog("DialogConfirmation_SaveFiledProceed".Localize(), () => EraseRun(callback), null, Dialog.Anchor.Center);
    }

    /// <summary>
    /// Records the run end as a loss, noting whether it was in battle, before the caller's erase or
    /// restart runs.
    /// </summary>
    private void EraseRun(Action callback)
    {
        saveManager.AnalyticsTrackRunEnd(false, saveManager.GetGameSequence() == SaveData.GameSequence.InBattle);
        callback?.Invoke();
    }

    // ==== HANDLERS ====

    private void HandleTowerHPChanged(SaveManager.PyreHPChangedSignalData data)
    {
        if (data.newHP <= 0 && saveManager.GetGameSequence() != SaveData.GameSequence.InBattle)
        {
            EndGame();
        }
    }

    /// <summary>
    /// Re-announces the run's state once the pubsub subscription succeeds; score is sent as 0 until
    /// the distance is positive.
    /// </summary>
    private void HandleSuccessfulSubscribe()
    {
        int score = saveManager.GetCurrentDistance() <= 0 ? 0 : saveManager.GetScore();

        if (saveManager.IsInBattle())
        {
            pubsubManager.UpdatePresence(new PubSubPresence()
            {
                Event = PubSubPresence.PresenceEvent.BattleStart,
                BattleIndex = saveManager.GetCurrentDistance(),
                CurrentBranch = saveManager.GetCurrentBranch(),
                TrainHP = saveManager.GetTowerHP(),
                MaxTrainHP = saveManager.GetMaxTowerHP(),
                Score = score
            });
        }
        else
        {
            // Outside a battle the last finished battle is reported, e.g. distance 4 gives
            // BattleEnd at index 3.
            pubsubManager.UpdatePresence(new PubSubPresence()
            {
                Event = PubSubPresence.PresenceEvent.BattleEnd,
                BattleIndex = saveManager.GetCurrentDistance() - 1,
                CurrentBranch = saveManager.GetCurrentBranch(),
                TrainHP = saveManager.GetTowerHP(),
                MaxTrainHP = saveManager.GetMaxTowerHP(),
                Score = score
            });
        }
    }

    /// <summary>
    /// Clears the presence leaderboard and listens for the subscribe result before subscribing, so
    /// the first presence update follows a successful join.
    /// </summary>
    private void SetupPubSub()
    {
        if (!string.IsNullOrWhiteSpace(saveManager.GetPubSubChannel()) &&
            (saveManager.GetRunType() == RunType.Daily || saveManager.GetRunType() == RunType.Matchmaker || saveManager.GetRunType() == RunType.Share))
        {
            pubsubManager.ResetPresenceLeaderboard();
            pubsubManager.SubscribeSuccessfulSignal.AddListener(HandleSuccessfulSubscribe);
            pubsubManager.Subscribe(new PubSubManager.PubSubJoinData
            {
                ChannelName = saveManager.GetPubSubChannel(),
                PresenceTimeout = saveManager.GetPubSubPresenceTimeout(),
                PresenceInterval = saveManager.GetPubSubPresenceInterval()
            });
        }
    }

    /// <summary>
    /// Resets the save for the challenge, applies it, resets battle mode with the challenge's timer
    /// scalar and starts the game; the timer is synced only when a start time is set.
    /// </summary>
    private void SetBattleChallenge(ChallengeData challengeData, RunType runType)
    {
        saveManager.TrackClassDefeat();
        saveManager.ResetSave(runType, challengeData.GetSharecodeOrID());

        if (saveManager.SetChallenge(challengeData, runType))
        {
            Log.Verbose(LogGroups.Gameflow, $"Started Hell Rush - {challengeData.GetSharecodeOrID()}");
            AnalyticsTrackRunStart(saveManager);
            battleModeManager.ResetBattleMode(challengeData.GetStartingConditions().BattleModeTimerScalar);
            StartGame(runType, challengeData.GetSharecodeOrID());

            if (challengeData.GetStartingConditions().BattleModeStartTime != default)
            {
                battleModeManager.SyncBattleModeTimer(challengeData.GetStartingConditions().BattleModeStartTime);
            }
        }
        else
        {
            screenManager.ShowNotificationDialog("Message_ChallengeLoadFailed".Localize());
        }
    }

    /// <summary>
    /// Only victories record these stats; both deck-size stats receive the current deck count and
    /// the fastest-win stat gets whole seconds of run time.
    /// </summary>
    private void UpdateEndGameRunStats(bool victory)
    {
        if (victory)
        {
            saveManager.SetRunStat(RunStat.StatType.SmallestDeck, saveManager.GetDeckState().Count);
            saveManager.SetRunStat(RunStat.StatType.LargestDeck, saveManager.GetDeckState().Count);
            saveManager.SetRunStat(RunStat.StatType.FastestRunTimeWin, (int)saveManager.GetRunTime().TotalSeconds);
        }
    }

    /// <summary>
    /// Called for each registering provider; listeners and the cheat are attached only when the
    /// mapping succeeds, i.e. when this provider fills that field.
    /// </summary>
    public void NewProviderAvailable(IProvider newProvider)
    {
        if (DepInjector.MapProvider<ScreenManager>(newProvider, ref screenManager))
        {
            screenManager.screenChangedSignal.AddListener(HandleScreenChanged);
        }
        DepInjector.MapProvider<PubSubManager>(newProvider, ref pubsubManager);
        if (DepInjector.MapProvider<SaveManager>(newProvider, ref saveManager))
        {
            saveManager.pyreHPChangedSignal.AddListener(HandleTowerHPChanged);
        }
        if (DepInjector.MapProvider<CheatScreen>(newProvider, ref cheatManager))
        {
            cheatManager.AddCheat("Game Over", "GameState", () => { EndGame(); });
        }
        DepInjector.MapProvider<SoundManager>(newProvider, ref soundManager);
        DepInjector.MapProvider<BattleModeManager>(newProvider, ref battleModeManager);
    }

    public void NewProviderFullyInstalled(IProvider newProvider)
    {
    }

    public void ProviderRemoved(IProvider removeProvider)
    {
    }
    
    /// <summary>
    /// Static so any caller can log a run start for a given save manager; covenant and mutator
    /// names are added as lists to the common analytics properties.
    /// </summary>
    public static void AnalyticsTrackRunStart(SaveManager saveManager)
    {
        List<AnalyticsValueString> covenants = new List<AnalyticsValueString>(saveManager.GetCovenantCount());
        foreach (var covenant in saveManager.GetCovenants())
        {
            covenants.Add(new AnalyticsValueString(covenant.GetName()));
        }
        List<AnalyticsValueString> mutators = new List<AnalyticsValueString>(saveManager.GetMutatorCount());
        foreach (var mutator in saveManager.GetMutators())
        {
            mutators.Add(new AnalyticsValueString(mutator.GetName()));
        }

        var props = saveManager.CreateCommonAnalyticsProps();
        props["Covenants"] = new AnalyticsValueList(covenants);
        props["Mutators"] = new AnalyticsValueList(mutators);

        Analytics.Track("RunStart", props);
    }

    /// <summary>
    /// Emotes appear only while the HUD is active, and only if the emote ID has a definition in the
    /// balance data; the map also gets them when it is active.
    /// </summary>
    public void EmoteMessageReceived(EmoteMessage emoteMessage)
    {
        if (screenManager == null || saveManager == null)
        {
            return;
        }

        if (!screenManager.GetScreenActive(ScreenName.Hud))
        {
            return;
        }

        Hud hud = screenManager.GetScreen(ScreenName.Hud) as Hud;
        MultiplayerEmoteDefinitionData.Definition emote = saveManager.GetBalanceData().GetMultiplayerEmoteDefinitionData().GetEmoteDefinition(emoteMessage.Emote);
        if (emote == null)
        {
            return;
        }

        soundManager.PlaySfx(emote.audioCue, AudioSfxPriority.Normal, false);
        
        if(screenManager.GetScreenActive(ScreenName.Map))
        {
            (screenManager.GetScreen(ScreenName.Map) as MapScreen).EmoteMessageReceived(emote.image, emoteMessage.PlayerName);
        }
        
        hud.EmoteMessageReceived(emote.image, emoteMessage.PlayerName);
    }

    /// <summary>
    /// On sign-out during gameplay, the run is left and a flushable spinner task is queued to cover
    /// the transition.
    /// </summary>
    private void HandlePlayerSigningOut()
    {
        if (screenManager.IsGameplayScreenActive())
        {
            LeaveGame();
            LoadingScreen.AddTask(new LoadInstantly(LoadingScreen.DisplayStyle.Spinner, null, flushable: true));
        }
    }

    /// <summary>
    /// Only live sharecode runs publish an activity with a join string and the current player
    /// count; battle-mode runs also set a cap of 8 players.
    /// </summary>
    private void AddMultiplayerActivity(RunType runType, string sharecode)
    {
        if (saveManager.IsAlive())
        {
            MultiplayerActivityData activityData = null;

            if (runType == RunType.Share)
            {
                activityData = new MultiplayerActivityData() { ConnectionString = "monstertrain://challenge/" + sharecode };
            }

            if (activityData != null)
            {
                activityData.CurrentPlayers = pubsubManager.PresenceLeaderboard.GetTotalPlayerCount();
                if (saveManager.IsBattleMode())
                {
                    activityData.MaxPlayers = 8;
                }

                AppManager.PlatformServices.MultiplayerActivity.SetActivity(activityData);
            }
        }
    }

    /// <summary>
    /// Removes the platform activity for Share and Matchmaker runs; other run types leave it
    /// unchanged.
    /// </summary>
    private void DeleteMultiplayerActivity(RunType runType)
    {
        if (runType == RunType.Share || runType == RunType.Matchmaker)
        {
            AppManager.PlatformServices.MultiplayerActivity.DeleteActivity();
        }
    }

    /// <summary>
    /// Latches the first time the main menu is active, which opens the gate for deep links.
    /// </summary>
    private void HandleScreenChanged()
    {
        if (!_hasMainMenuEverBeenShown && screenManager != null && screenManager.GetScreenActive(ScreenName.MainMenu))
        {
            _hasMainMenuEverBeenShown = true;
        }
    }
}
