/*
 * Runs a per-round countdown for a timed multiplayer mode, measured against the network-skewed UTC
 * clock. SyncBattleModeTimer waits until the pub/sub manager reports it is subscribed, then starts
 * the first round. While an end time is set, each Update recomputes the time left, plays a warning
 * sound near five seconds and dispatches a warning signal near ten. On expiry it either ends the
 * game or dispatches autoplay, then starts the next round until the run's last eligible distance.
 * Rank changes from the presence leaderboard record the player's placement and can queue an
 * end-game load. A default DateTime end time marks that no timer is running; reset, stop and
 * update all share this marker.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LansaLix;
using LansaLix.Audio;
using LansaLix.Loading;
using LansaLix.Analytics;
using LansaLix.Logging;
using LansaLix.Networking;

public class BattleModeManager : MonoBehaviour, IProvider, IClient
{
    [SerializeField] private CollectableRelicData startingRelicData = null;
	public RelicData StartingRelicData => startingRelicData;
    /// <summary>
    /// -1 marks that no round has started yet; the first StartBattleModeNextLevelTimer call
    /// increments it to round 1.
    /// </summary>
    private const int BATTLE_LEVEL_UNSET = -1;
    public int BattleModeLevelIndex { get; set; } = BATTLE_LEVEL_UNSET;
    /// <summary>
    /// default(DateTime) means no timer is running; DoBattleModeUpdate ticks only while this
    /// differs from it.
    /// </summary>
    private DateTime _battleModeLevelEndTime;
    public TimeSpan BattleModeTimeLeft { get; private set; }
    private SaveManager _saveManager;
    private GameStateManager _gameStateManager;
    private SoundManager _soundManager;
    private PubSubManager _pubsubManager;
    
    public Signal BattleModeAutoplaySignal { get; } = new Signal();
    public Signal<int> BattleModeLevelTimerStartedSignal { get; } = new Signal<int>();
    public Signal BattleModeResetSignal { get; } = new Signal();
    public Signal<BattleModeUI.BattleModeState, TimeSpan> BattleModeUISignal { get; } = new Signal<BattleModeUI.BattleModeState, TimeSpan>();
    public Signal BattleModeTimerEndingSignal = new Signal();
    /// <summary>
    /// These latch so each warning fires once per round; they are cleared when a round expires and
    /// on reset.
    /// </summary>
    private bool _playedWarningSfx = false;
    private bool _playedWarningMessage = false;

    /// <summary>
    /// Records that the Autoplay UI state was already dispatched, so RefreshBattleModeUI sends it
    /// only once until a non-autoplay refresh clears the flag.
    /// </summary>
    private bool _uiSetAutoplay = false;

    /// <summary>
    /// Registering with the dependency injector is how the managers this class needs arrive,
    /// through NewProviderAvailable.
    /// </summary>
    private void Start()
    {
        AppManager.LogManagerStartBegin(GetType());
        DepInjector.AddProvider(this);
        AppManager.LogManagerStartEnd(GetType());
    }

    private void OnDestroy()
    {
        DepInjector.RemoveProvider(this);
        _pubsubManager?.PresenceLeaderboard?.BattleModeRankSignal.RemoveListener(HandlePlayerRankChange);
        StopWaitingForSubscribe();
    }

    private void Update()
    { 
        AppManager.LogManagerUpdate(GetType());
        DoBattleModeUpdate();
        AppManager.LogManagerUpdate(GetType(), "2");
    }

    /// <summary>
    /// Returns to the pre-round state and cancels any pending subscribe wait. timerScalar
    /// multiplies balance-data durations for later rounds; for example, 0.5 turns a 60 second round
    /// into 30.
    /// </summary>
    public void ResetBattleMode(double timerScalar = 1f)
    {
        Log.Verbose(LogGroups.Gameplay,$"Resetting battle mode - timer scalar: {timerScalar}");
        _battleModeLevelEndTime = new DateTime();
        BattleModeTimeLeft = TimeSpan.Zero;
        BattleModeLevelIndex = BATTLE_LEVEL_UNSET;
        _playedWarningSfx = false;
        _playedWarningMessage = false;
        _battleModeTimerScalar = timerScalar;

        StopWaitingForSubscribe();
        BattleModeResetSignal.Dispatch();
    }

    public void SyncBattleModeTimer(DateTime startTime)
    {
        // A round starts only when none has begun and the start time is not already in the past. A
        // repeated call replaces a pending wait rather than adding a second one.
        if (BattleModeLevelIndex == BATTLE_LEVEL_UNSET && 
            startTime >= HadesNetworkCaller.GetUtcNowWithSkew())
        {
            if (_waitForSubscribeCoroutine != null)
            {
                StopCoroutine(_waitForSubscribeCoroutine);
            }
            _waitForSubscribeCoroutine = StartCoroutine(StartBattleModeTimerWhenSubscribed(startTime));
        }
    }

    public void RefreshBattleModeUI()
    {
        // Once every player is ranked, the UI is hidden and the timer stopped.
        if (_pubsubManager.PresenceLeaderboard.AllPlayersRanked)
        {
            BattleModeUISignal.Dispatch(BattleModeUI.BattleModeState.Hidden, new TimeSpan());
            StopBattleModeTimer();
            return;
        }
        // The round index runs ahead of distance when the timer has moved on while the player is
        // still fighting. With distance 2, index 4 shows autoplay; index 3, after autoplay was
        // shown, re-dispatches the round-started signal instead.
        var isAutoplayTimerDisplayed = _uiSetAutoplay
                                       && BattleModeLevelIndex == _saveManager.GetCurrentDistance() + 1;
        var shouldShowAutoplay = _saveManager.GetGameSequence() == SaveData.GameSequence.InBattle
                                 && BattleModeLevelIndex > _saveManager.GetCurrentDistance() + 1;
        if (shouldShowAutoplay)
        {
            if (!_uiSetAutoplay)
            {
                _uiSetAutoplay = true;
                BattleModeUISignal.Dispatch(BattleModeUI.BattleModeState.Autoplay, new TimeSpan());
            }
            return;
        }
        if (isAutoplayTimerDisplayed)
        {
            BattleModeLevelTimerStartedSignal.Dispatch(BattleModeLevelIndex);
        }
        else
        {
            BattleModeUISignal.Dispatch(BattleModeUI.BattleModeState.NONE, BattleModeTimeLeft);
        }
        // Any path reaching here leaves autoplay mode, so the next switch into it dispatches
        // again.
        _uiSetAutoplay = false;
    }

    public void StopBattleModeTimer()
    {
        // Clearing the end time stops Update from ticking but keeps the round index.
        _battleModeLevelEndTime = new DateTime();
        StopWaitingForSubscribe();
    }

    public void NewProviderAvailable( IProvider newProvider )
    {
        DepInjector.MapProvider( newProvider, ref _saveManager );
        DepInjector.MapProvider( newProvider, ref _gameStateManager);
        DepInjector.MapProvider( newProvider, ref _soundManager);
        // Subscribes to rank changes only when the pub/sub manager is newly mapped.
        if (DepInjector.MapProvider( newProvider, ref _pubsubManager))
        {
            _pubsubManager.PresenceLeaderboard.BattleModeRankSignal.AddListener(HandlePlayerRankChange);
        }
    }
    
    private void HandlePlayerRankChange()
    {
        // A rank above zero means the player's placement is final. If the game is not already
        // over, an end-game load task is queued, with rank 1 reported as last alive. If the game
        // is already over, rank 1 only updates mastery criteria.
        if (_gameStateManager && _pubsubManager.PresenceLeaderboard.PlayerRank > 0)
        {
            Log.Verbose(LogGroups.Pubsub, $"Ending game because the player's BattleMode rank was determined: {_pubsubManager.PresenceLeaderboard.PlayerRank}");
            _saveManager.SetBattleModeRank(_pubsubManager.PresenceLeaderboard.PlayerRank);
            if (_saveManager.GetGameSequence() != SaveData.GameSequence.GameOver)
            {
                LoadingScreen.AddTask(new LoadEndGame(_gameStateManager, 
                                                      _pubsubManager.PresenceLeaderboard.PlayerRank == 1 ? GameStateManager.EndGameReason.BattleModeLastAlive : GameStateManager.EndGameReason.None));
            }
            else if (_pubsubManager.PresenceLeaderboard.PlayerRank == 1)
            {
                _saveManager.UpdateUnlockedMasteryCriteria();
            }
        }
    }

    public void NewProviderFullyInstalled( IProvider newProvider )
    {
    }

    public void ProviderRemoved( IProvider removeProvider )
    {
        DepInjector.UnmapProvider( removeProvider, ref _saveManager );
        DepInjector.UnmapProvider( removeProvider, ref _gameStateManager);
        DepInjector.UnmapProvider( removeProvider, ref _soundManager);
        if (DepInjector.UnmapProvider( removeProvider, ref _pubsubManager))
        {
            (removeProvider as PubSubManager).PresenceLeaderboard.BattleModeRankSignal.RemoveListener(HandlePlayerRankChange);
        }
    }


    private void DoBattleModeUpdate()
    {
        if (_battleModeLevelEndTime != new DateTime())
        {
            RefreshBattleModeTimeLeft();
        }
    }

    /// <summary>
    /// Advances the round and sets its end time. A supplied startTime sets the duration to the
    /// seconds until that moment, aligning the round with the shared start. Otherwise the
    /// balance-data duration for this round is multiplied by the timer scalar.
    /// </summary>
    private void StartBattleModeNextLevelTimer(DateTime startTime = default)
    {
        BattleModeLevelIndex++;
        double d;
        // On the first round only, the platform multiplayer activity is cleared and every player
        // in the presence leaderboard is reported as recently seen.
        if (BattleModeLevelIndex == 1)
        {
            AppManager.PlatformServices.MultiplayerActivity.DeleteActivity();
            var playerPresences = _pubsubManager.PresenceLeaderboard.GetPlayerPresences();
            var seenPlayers = new List<string>();
            foreach (var presenceLeaderboardPlayerPresencePair in playerPresences)
            {
                seenPlayers.Add(presenceLeaderboardPlayerPresencePair.Key);
            }
            AppManager.PlatformServices.MultiplayerActivity.ReportRecentPlayersSeen(seenPlayers);
        }
        Log.Verbose(LogGroups.Gameflow, $"Starting Hell Rush round {BattleModeLevelIndex}");

        if (startTime != default)
        {
            d = (startTime - HadesNetworkCaller.GetUtcNowWithSkew()).TotalSeconds;
        }
        else
        {
            d = _saveManager.GetBalanceData().GetBattleModeDuration(battleIndex: BattleModeLevelIndex);
            d *= _battleModeTimerScalar;
        }
        _battleModeLevelEndTime = HadesNetworkCaller.GetUtcNowWithSkew().AddSeconds(d);
        Log.Verbose(LogGroups.Gameplay, $"Starting next battle mode timer for battle index {BattleModeLevelIndex} with duration of {d}");
        BattleModeLevelTimerStartedSignal.Dispatch(BattleModeLevelIndex);
    }
    
    private void RefreshBattleModeTimeLeft()
    {
        // This can go negative when a frame lands past the end time; it is clamped to zero below.
        BattleModeTimeLeft = _battleModeLevelEndTime - HadesNetworkCaller.GetUtcNowWithSkew();
        if (!_playedWarningSfx)
        {
            // Casting to int truncates, so with 5.9 seconds left the value is 5 and the sound
            // plays; it fires as soon as less than six seconds remain. The ten-second message
            // below works the same way.
            if( ((int)BattleModeTimeLeft.TotalSeconds) <= 5 )
            {
                _playedWarningSfx = true;
                _soundManager.PlaySfx("UI_BattleMode_TimerWarning",AudioSfxPriority.Normal,false);
            }
        }

        if (!_playedWarningMessage)
        {
            if( ((int)BattleModeTimeLeft.TotalSeconds) <= 10 )
            {
                _playedWarningMessage = true;
                BattleModeTimerEndingSignal.Dispatch();
            }
        }
        
        // On expiry the end time and warning latches are cleared before the outcome is decided.
        if (BattleModeTimeLeft <= TimeSpan.Zero)
        {
            BattleModeTimeLeft = TimeSpan.Zero;
            _battleModeLevelEndTime = new DateTime();
            _playedWarningSfx = false;
            _playedWarningMessage = false;
            
            if (_saveManager.GetGameSequence() != SaveData.GameSequence.GameOver)
            {
            
                // If the player is not in combat and has not moved past the expiring round (for
                // example round 3 with distance 2), the game ends. Otherwise autoplay is
                // signalled.
                if (_saveManager.GetGameSequence() != SaveData.GameSequence.InBattle && _saveManager.GetCurrentDistance() <= BattleModeLevelIndex - 1)
                {
                    Log.Verbose(LogGroups.Gameplay, $"Ending game for battle mode battle index {BattleModeLevelIndex} - player hadn't started combat");
                    GameStateManager gameStateManager = _gameStateManager;
                    if (gameStateManager == null)
                    {
                        Log.Warning(LogGroups.Gameplay, "GameStateManager instance is null in when trying to call EndGame from RefreshBattleModeTimeLeft!");
                    }
                    else
                    {
                        gameStateManager.EndGame(GameStateManager.EndGameReason.None);
                    }
                }
                else
                {
                    BattleModeAutoplaySignal.Dispatch();
                }
            }
            // This is the last distance that still gets another round: run length minus 1 when
            // Hellforged is enabled for the run, otherwise minus 2. A run length of 10 gives 9 or
            // 8.
            int maxLevel = _saveManager.IsDlcEnabledForCurrentRun( DLC.Hellforged ) ? _saveManager.GetRunLength()-1 : _saveManager.GetRunLength()-2;
            if (_saveManager.GetCurrentDistance() <= maxLevel)
            {
                StartBattleModeNextLevelTimer();
            }

        }
    }

    /// <summary>
    /// Checks each frame until the pub/sub manager is subscribed, then starts the round with the
    /// shared start time.
    /// </summary>
    private IEnumerator StartBattleModeTimerWhenSubscribed(DateTime startTime)
    {
        yield return new WaitUntil(() => _pubsubManager.Subscribed);
        StartBattleModeNextLevelTimer(startTime);
    }

    /// <summary>
    /// Cancelling the pending wait stops a reset or stop from being followed by a late round start.
    /// </summary>
    private void StopWaitingForSubscribe()
    {
        if (_waitForSubscribeCoroutine != null)
        {
            StopCoroutine(_waitForSubscribeCoroutine);
            _waitForSubscribeCoroutine = null;
        }
    }

    /// <summary>
    /// Non-null only while StartBattleModeTimerWhenSubscribed is pending.
    /// </summary>
    private Coroutine _waitForSubscribeCoroutine;
    private double _battleModeTimerScalar = 1f;
}
