/*
 * Joins a PubNub channel for a multiplayer run, publishes this player's presence state and emotes
 * there, and turns incoming presence events and backend messages into leaderboard updates, battle
 * timer syncs and emote notifications. Subscribe builds a PubNub client from the join data. The
 * subscribe callback then marks the subscription, starts a connection watchdog in battle mode and
 * pulls the current occupants with HereNow. Presence from HereNow and from leave, state-change and
 * timeout events is decoded into PubSubPresence objects, passed through a display-name check and
 * applied to PresenceLeaderboard. Leaving the channel, an access denial or UnsubscribeAll ends in
 * CleanUp, which clears the per-channel state; the configuration step reads the user id from the
 * save manager, so DepInjector must have mapped it before Subscribe.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LansaLix;
using System.Linq;
using PubNubAPI;
using UnityEngine;
using LansaLix.Logging;

public sealed class PubSubManager : MonoBehaviour, IProvider, IClient
{
    /// <summary>
    /// Carries the channel and PubNub presence timing that Subscribe needs. It is kept in _joinData
    /// so an access-denied retry can subscribe again with the same values.
    /// </summary>
    public class PubSubJoinData
    {
        public string ChannelName { get; set; }
        /// <summary>
        /// Copied unchanged into PNConfiguration.PresenceTimeout.
        /// </summary>
        public int PresenceTimeout { get; set; }
        /// <summary>
        /// Applied only when greater than zero; zero or a negative value leaves the PubNub default
        /// interval in place.
        /// </summary>
        public int PresenceInterval { get; set; }
    }

    /// <summary>
    /// Sent through ConnectionStateSignal: Disconnected on the first disconnect of a streak,
    /// Connected on every reconnect.
    /// </summary>
    public enum PubSubConnectedState
    {
        Connected,
        Disconnected
    }

    // PubNub State Data Keys
    const string BattleIndex = "battleIndex";
    const string Event = "event";
    const string Name = "name";
    const string PlayerId = "playerId";
    const string RunId = "runId";
    const string TrainHP = "trainHP";
    const string MaxTrainHP = "maxTrainHP";
    const string Score = "score";
    const string CurrentBranch = "currentBranch";
    const string IsAbandonNonCombat = "isAbandonNonCombat";
    const string IsVictorious = "isVictorious";

    // PubNub Event Data Keys
    const string PubNubJoinEvent = "join";
    /// <summary>
    /// Matched against presenceEvent.Event in TryHandlePresenceReceived. Leave events are resolved
    /// from the cached leaderboard row, while state-change and timeout events are decoded from the
    /// state they carry.
    /// </summary>
    const string PubNubStateChangeEvent = "state-change";
    const string PubNubLeaveEvent = "leave";
    const string PubNubTimeoutEvent = "timeout";

    // PubNub HereNow retry config
    const float PubNubHereNowRetryDelay = 5f;
    /// <summary>
    /// With a limit of one, each Subscribe yields at most two HereNow calls: the one after
    /// connecting and one delayed retry 5 seconds later.
    /// </summary>
    const int PubNubHereNowMaxNumRetries = 1;

    // Disconnection config
    const int ConnectionDisconnectMax = 4;

    const string PlayerNameEncodeSeparator = ".";
    /// <summary>
    /// Current emote throttle window in seconds. Each accepted publish resets it to
    /// timeBetweenEmoteMessages, and each throttled attempt doubles it.
    /// </summary>
    float cooldownDuration = 0f;

    [SerializeField] private float timeBetweenEmoteMessages = 2.5f;

    /// <summary>
    /// Highest score sent in the current subscription, so SetPresenceState never sends a lower
    /// value; Subscribe resets it to 0.
    /// </summary>
    int _scoreToSend = -1;
    string _currentRunId = string.Empty;
    /// <summary>
    /// MaxValue means nothing has been received yet. It is set to the current UTC time on subscribe
    /// success, HereNow replies, presence events for this channel and parsed messages, and
    /// CheckForConnectionLost measures silence against it.
    /// </summary>
    DateTime _lastPubNubCommuncationTimestamp = DateTime.MaxValue;
    /// <summary>
    /// Grace period added to the battle duration before the watchdog treats the connection as lost.
    /// </summary>
    int _connectionLostBufferSeconds = 30;

    /// <summary>
    /// HandlePresenceChanged listens to this from Start. State-change and timeout events reach the
    /// leaderboard through this signal, while HereNow results and leave events call
    /// HandlePresenceChanged directly.
    /// </summary>
    public Signal<PubSubPresence> PresenceChangedSignal = new Signal<PubSubPresence>();
    public Signal SubscribeSuccessfulSignal = new Signal();
    public Signal<PubSubConnectedState> ConnectionStateSignal = new Signal<PubSubConnectedState>();

    /// <summary>
    /// True only after a connected callback names the current channel; CleanUp clears it.
    /// </summary>
    public bool Subscribed { get; private set; }
    /// <summary>
    /// Set true when the game is left because of connection loss; Subscribe clears it.
    /// </summary>
    public bool TimeoutLeaveGame { get; set; }
    public PresenceLeaderboard PresenceLeaderboard { get; private set; }

    private PubNub _pubnub;
    private string _channelName;
    /// <summary>
    /// Allows a single re-subscribe after a 403 on subscribe; CleanUp clears it.
    /// </summary>
    private bool _subscribeRetried;
    private int _hereNowRetryCount;
    private PubSubJoinData _joinData;
    private SaveManager _saveManager;
    private BattleModeManager _battleModeManager;
    private GameStateManager _gameStateManager;
    private ScreenManager _screenManager;
    private IPlatformServices _platformServices;
    /// <summary>
    /// Time.time of the last emote that was actually published; it starts at 0.
    /// </summary>
    private float _timeSinceLastPublishEmoteMessage;

    private Coroutine _connectionLostCoroutine;
    /// <summary>
    /// Disconnect callbacks since the last reconnect.
    /// </summary>
    private int _connectionDisconnectedCount;

    public void Subscribe(PubSubJoinData joinData)
    {
        // Null join data or an empty channel name is rejected before any state changes.
        if (joinData == null || string.IsNullOrEmpty(joinData.ChannelName))
        {
            Log.Warning(LogGroups.Pubsub, "Subscribe called with invalid PubSubJoinData");
            return;
        }

        // An earlier channel is still set, so that channel and its presence channel are left
        // first. The unsubscribe is not awaited, and the new subscription starts right away.
        if (!string.IsNullOrEmpty(_channelName))
        {
            Log.Warning(LogGroups.Pubsub, "Subscribe called while currently still subscribed to " + _channelName + ". Unsubscribing from " + _channelName);
            _pubnub.Unsubscribe()
                .Channels(new List<string> { _channelName, _channelName + Utility.PresenceChannelSuffix })
                .Async((result, status) => 
                {
                    if (status.Error) {
                        Log.Warning(LogGroups.Pubsub, $"Unsubscribe error: {status.StatusCode} {status.ErrorData} {status.Category}");
                    }
                });
        }

        // Per-subscription state is reset before the client is built, so callbacks from the new
        // client see fresh counters.
        TimeoutLeaveGame = false;
        _hereNowRetryCount = 0;
        _joinData = joinData;
        _scoreToSend = 0;
        _channelName = joinData.ChannelName;
        _currentRunId = _saveManager?.GetRunId();
        cooldownDuration = timeBetweenEmoteMessages;

        // A null configuration (missing keys) makes Initialize return without subscribing, while
        // _channelName stays set.
        Initialize(GetPubnubConfiguration(joinData.PresenceTimeout, joinData.PresenceInterval));
    }

    /// <summary>
    /// Leaves every channel. CleanUp runs only when the reply lists the current channel among the
    /// affected ones, so a reply that names other channels leaves the state intact.
    /// </summary>
    public void UnsubscribeAll()
    {
        if (_pubnub == null)
        {
            return;
        }

        Log.Verbose(LogGroups.Pubsub, "Unsubscribing " + _pubnub.PNConfig.UUID + " from all channels");

        _pubnub.UnsubscribeAll()
            .Async((result, status) =>
            {
                if (status?.AffectedChannels != null && status.AffectedChannels.Contains(_channelName))
                {
                    Log.Verbose(LogGroups.Pubsub, "UnsubscribeAll with channel " + _channelName + " successful");
                    CleanUp();
                }
                if (status.Error) {
                    Log.Warning(LogGroups.Pubsub, $"UnsubscribeAll error: {status.StatusCode} {status.ErrorData} {status.Category}");
                }
            });
    }

    /// <summary>
    /// Fills in a missing name, player id and run id from the save manager and the current run,
    /// then pushes the state to the channel. presenceSetCallback receives whether the state update
    /// succeeded; on a Leave event it is handed on to Unsubscribe instead.
    /// </summary>
    public void UpdatePresence(PubSubPresence presence, Action<bool> presenceSetCallback = null)
    {
        if (_pubnub == null)
        {
            return;
        }

        // Set presence object properties that could be empty
        if (string.IsNullOrWhiteSpace(presence.GetPlayerName(false)))
        {
            presence.SetPlayerFriendlyName(_saveManager?.GetAnalyticsUserFriendlyName() ?? string.Empty);
        }

        if (string.IsNullOrWhiteSpace(presence.PlayerId))
        {
            presence.PlayerId = _saveManager?.GetAnalyticsUserId() ?? string.Empty;
        }

        if (string.IsNullOrWhiteSpace(presence.RunId))
        {
            presence.RunId = _currentRunId;
        }

        // Update player's presence data in leaderboard first
        if (presence.Event == PubSubPresence.PresenceEvent.BattleEnd
            || presence.Event == PubSubPresence.PresenceEvent.BattleStart
            || presence.Event == PubSubPresence.PresenceEvent.GameOver)
        {
            // Only battle start, battle end and game over update this player's row here. The row
            // is written before the state is sent, so it does not depend on the network reply.
            PresenceLeaderboard.PlayerDataPresenceParams leaderboardPresence = new()
            {
                PlayerFriendlyName = presence.GetPlayerName(false),
                PlayerId = presence.PlayerId,
                Score = presence.Score,
                TrainHP = presence.TrainHP,
                MaxTrainHP = presence.MaxTrainHP,
                BattleIndex = presence.BattleIndex,
                PresenceEvent = presence.Event,
                IsVictorious = presence.IsVictorious
            };
            PresenceLeaderboard.AddCurrentPlayerDataToPresence(leaderboardPresence);
        }

        Log.Verbose(LogGroups.Pubsub, $"Update presence for {presence.GetPlayerName(false)} - {presence.Event} - {presence.BattleIndex}");
        SetPresenceState(presence, presenceSetCallback);
    }

    /// <summary>
    /// Clears all rows and hands the leaderboard the current platform services.
    /// </summary>
    public void ResetPresenceLeaderboard()
    {
        PresenceLeaderboard.ResetPresences();
        PresenceLeaderboard.SetPlatformServices(_platformServices);
    }

    public void PublishEmoteMessage(EmoteMessage message)
    {
        if (_pubnub == null) return;
        if (message == null) return;
        if (string.IsNullOrWhiteSpace(_channelName)) return;

        // Throttle example with the default 2.5 s. A publish at t=10 sets the window to 2.5. A
        // call at t=11 is dropped and doubles it to 5. A call at t=14 is still within 5 s of t=10,
        // so it is dropped and doubles it to 10. The first call after t=20 publishes and resets
        // the window to 2.5. The window never grows past 3600 s.
        float time = Time.time;

        if (time - _timeSinceLastPublishEmoteMessage > cooldownDuration)
        {
            //Updating the last timestamp
            _timeSinceLastPublishEmoteMessage = time;
            cooldownDuration = timeBetweenEmoteMessages; //Resetting the cooldownDuration to the default timeBetweenEmoteMessages
            // The player name goes out in the dot-separated byte form from EncodePlayerName, and
            // MessageReceived decodes it on arrival.
            string toJson = JsonUtility.ToJson(new EmoteMessage(message.Emote, EncodePlayerName(message.PlayerName)));
            _pubnub?.Publish()
                    .Channel(_channelName)
                    .Message(toJson)
                    .Async((_, status) =>
                    {
                        // The log shows the message as passed in, not the encoded JSON that was
                        // sent.
                        string messageData = JsonUtility.ToJson(message);
                        if (!status.Error)
                        {
                            Log.Verbose(LogGroups.Pubsub, "Published emote message to channel " + _channelName + ": " + messageData);
                        }
                        else
                        {
                            Log.Error(LogGroups.Pubsub, $"Failed to publish emote message to channel {_channelName}: {messageData}\n{status.Error}\n{status.ErrorData.Info}");
                        }
                    });
        }
        else
        {
            cooldownDuration = Mathf.Min(cooldownDuration * 2f, 3600);
        }

        // The local game state gets this player's own emote here whether or not the publish was
        // throttled. MessageReceived skips channel echoes that carry this player's name.
        if (message.MessageType == "emote")
        {
            _gameStateManager.EmoteMessageReceived(message);
        }
    }

    public void NewProviderAvailable(IProvider newProvider)
    {
        // The HP listener is attached only when this provider newly maps the save manager.
        if (DepInjector.MapProvider(newProvider, ref _saveManager))
        {
            _saveManager.pyreHPChangedSignal.AddListener(HandleHPChanged);
        }
        DepInjector.MapProvider(newProvider, ref _battleModeManager);
        DepInjector.MapProvider(newProvider, ref _gameStateManager);
        DepInjector.MapProvider(newProvider, ref _screenManager);
        DepInjector.MapProvider(newProvider, ref _platformServices);
    }

    public void ProviderRemoved(IProvider removeProvider)
    {
        DepInjector.UnmapProvider(removeProvider, ref _saveManager);
        DepInjector.UnmapProvider(removeProvider, ref _battleModeManager);
        DepInjector.UnmapProvider(removeProvider, ref _gameStateManager);
        DepInjector.UnmapProvider(removeProvider, ref _screenManager);
        DepInjector.UnmapProvider(removeProvider, ref _platformServices);
    }

    public void NewProviderFullyInstalled(IProvider newProvider)
    {
    }

    /// <summary>
    /// Registers this manager with DepInjector and creates the leaderboard; PresenceLeaderboard is
    /// null until this has run.
    /// </summary>
    private void Start()
    {
        AppManager.LogManagerStartBegin(GetType());
        DepInjector.AddProvider(this);
        PresenceLeaderboard = new PresenceLeaderboard();
        PresenceChangedSignal.AddListener(HandlePresenceChanged);
        AppManager.LogManagerStartEnd(GetType());
    }

    private void OnDestroy()
    {
        // The channel is left only when one is set, and then both listeners are detached.
        if (!string.IsNullOrEmpty(_channelName))
        {
            UnsubscribeAll();
        }
        DepInjector.Remove(this);
        PresenceChangedSignal?.RemoveListener(HandlePresenceChanged);
        _saveManager?.pyreHPChangedSignal.RemoveListener(HandleHPChanged);
    }

    /// <summary>
    /// Returns the manager to its unsubscribed state. Flags, channel, run id, timestamp,
    /// leaderboard rows and the watchdog are reset first, then the PubNub client is cleaned up and
    /// battle mode is reset.
    /// </summary>
    private void CleanUp()
    {
        _subscribeRetried = false;
        Subscribed = false;
        _channelName = null;
        _currentRunId = string.Empty;
        _lastPubNubCommuncationTimestamp = DateTime.MaxValue;
        PresenceLeaderboard.ResetPresences();
        StopConnectionLostCoroutine();

        Log.Verbose(LogGroups.Pubsub, $"Calling PubNub.CleanUp");
        _pubnub?.CleanUp();

        _battleModeManager?.ResetBattleMode();
    }

    private void HandlePresenceChanged(PubSubPresence presence)
    {
        // TrainHP is clamped to 0..280 before use, so 300 becomes 280 and -5 becomes 0.
        presence.TrainHP = Mathf.Clamp(presence.TrainHP, 0, 280);

        // Events not listed here leave the leaderboard untouched.
        switch (presence.Event)
        {
            case PubSubPresence.PresenceEvent.BattleStart:
            case PubSubPresence.PresenceEvent.BattleEnd:
            case PubSubPresence.PresenceEvent.MapChoice:
                PresenceLeaderboard.AddPresence(presence);
                break;
            // Game over and leave keep the player's row once the battle mode run has started, so
            // the player stays on the board for the rest of the run; before that the row is
            // removed.
            case PubSubPresence.PresenceEvent.GameOver:
            case PubSubPresence.PresenceEvent.Leave:
                if (_saveManager.BattleModeRunHasStarted())
                {
                    PresenceLeaderboard.AddPresence(presence);
                }
                else
                {
                    PresenceLeaderboard.RemovePresence(presence);
                }
                break;
        }
    }

    public void HandleHPChanged(SaveManager.PyreHPChangedSignalData data)
    {
        // Mirrors save-data HP changes into this player's row, if one exists. HP is capped at the
        // total, so newHP 120 with totalHP 100 shows 100/100. Score is written as 0, and name,
        // index, event and victory flag are copied from the cached presence.
        if (PresenceLeaderboard.PlayerExists(_saveManager.GetAnalyticsUserId()))
        {
            PubSubPresence presence = PresenceLeaderboard.GetPlayerPresences()[_saveManager.GetAnalyticsUserId()].Presence;

            PresenceLeaderboard.PlayerDataPresenceParams leaderboardPresence = new()
            {
                PlayerFriendlyName = presence.GetPlayerName(false),
                PlayerId = presence.PlayerId,
                Score = 0,
                TrainHP = Mathf.Min(data.newHP, data.totalHP),
                MaxTrainHP = data.totalHP,
                BattleIndex = presence.BattleIndex,
                PresenceEvent = presence.Event,
                IsVictorious = presence.IsVictorious
            };
            PresenceLeaderboard.AddCurrentPlayerDataToPresence(leaderboardPresence);
        }
    }

    // PubNub State Data
    private void SetPresenceState(PubSubPresence presence, Action<bool> presenceSetCallback)
    {
        if (_pubnub == null)
        {
            return;
        }

        // The score sent is the maximum seen in this subscription: after sending 50, a presence
        // with 30 still sends 50, and one with 70 sends 70.
        _scoreToSend = presence.Score < _scoreToSend ? _scoreToSend : presence.Score;

        Log.Verbose(LogGroups.Pubsub, $"Setting presence state '{presence.Event}' for battle index {presence.BattleIndex} with score/HP: {_scoreToSend}/{presence.TrainHP}");
        // The keys must match those read by PresenceFromState. The name is byte-encoded, and the
        // two flags go out as "True"/"False" strings that Boolean.TryParse reads back.
        _pubnub.SetPresenceState()
            .Channels(new List<string> { _channelName })
            .State(new Dictionary<string, object>()
            {
                { Event, presence.Event.ToString() },
                { BattleIndex, presence.BattleIndex },
                { Name, EncodePlayerName(presence.GetPlayerName(false)) },
                { PlayerId, presence.PlayerId },
                { RunId, presence.RunId },
                { TrainHP, presence.TrainHP },
                { MaxTrainHP, presence.MaxTrainHP },
                { Score, _scoreToSend },
                { CurrentBranch, presence.CurrentBranch },
                { IsAbandonNonCombat, presence.IsAbandonNonCombat.ToString() },
                { IsVictorious, presence.IsVictorious.ToString() }
            })
            .UUID(_pubnub.PNConfig.UUID)
            .Async((result, status) =>
            {
                // For a Leave, the channel is left only after this reply arrives, whether or not
                // it reports an error. presenceSetCallback then fires from Unsubscribe, and only
                // if the unsubscribe reply lists the channel.
                if (presence.Event == PubSubPresence.PresenceEvent.Leave)
                {
                    Unsubscribe(presenceSetCallback);
                }
                else
                {
                    presenceSetCallback?.Invoke(!status.Error);
                }

                if (status.Error)
                {
                    Log.Warning(LogGroups.Pubsub, $"SetPresenceState error: {status.StatusCode} {status.ErrorData} {status.Category}");
                }
            });
    }

    /// <summary>
    /// Builds the client configuration only when both the publish key and the subscribe key are
    /// present; otherwise it returns null. The analytics user id serves as both auth key and UUID,
    /// which is the id PresenceFromState and the leave handling compare against for this player.
    /// </summary>
    private PNConfiguration GetPubnubConfiguration(int presenceTimeout, int presenceInterval)
    {
        PNConfiguration config = new PNConfiguration();
       
        if (!string.IsNullOrWhiteSpace(AppManager.EnvironmentConfig?.PubSubPublishKey)
            && !string.IsNullOrWhiteSpace(AppManager.EnvironmentConfig?.PubSubSubscribeKey))
        {
            config.PublishKey = AppManager.EnvironmentConfig.PubSubPublishKey;
         	config.SubscribeKey = AppManager.EnvironmentConfig.PubSubSubscribeKey;
            config.AuthKey = _saveManager.GetAnalyticsUserId();
            config.UUID = _saveManager.GetAnalyticsUserId();
            config.PresenceTimeout = presenceTimeout;
            // Zero or negative keeps the configuration's own interval.
            if(presenceInterval > 0)
            {
                config.PresenceInterval = presenceInterval;
            }
            config.HeartbeatNotificationOption = PNHeartbeatNotificationOption.All;
            config.Origin = "pubsub-origin.example";
            return config;
        }
        else
        {
            Log.Warning(LogGroups.Pubsub, "PubSub keys could not be loaded");
            return null;
        }
    }

    private void Initialize(PNConfiguration config)
    {
        if (config == null)
        {
            Log.Warning(LogGroups.Pubsub, "Configuration null during initialization");
            return;
        }
        // The handler is detached from the previous client before it is replaced, so that client's
        // callbacks no longer reach this manager.
        if (_pubnub != null)
        {
            _pubnub.SubscribeCallback -= SubscribeCallbackHandler;
        }
        _pubnub = new PubNub(config, gameObject);
        _pubnub.SubscribeCallback += SubscribeCallbackHandler;

        Log.Verbose(LogGroups.Pubsub, "Subscribing " + _pubnub.PNConfig.UUID + " to " + _channelName);
        // Subscribes with presence. The outcome arrives later through SubscribeCallbackHandler,
        // and a connected status there starts the HereNow and watchdog steps.
        _pubnub.Subscribe()
            .Channels(new List<string> { _channelName })
            .WithPresence()
            .Execute();
    }

    /// <summary>
    /// Leaves the current channel and its presence channel. When the reply lists the channel,
    /// CleanUp runs and then the callback gets whether the reply was free of errors. With no client
    /// or no channel, it returns without calling the callback.
    /// </summary>
    private void Unsubscribe(Action<bool> unsubscribeCallback = null)
    {
        if (_pubnub == null)
        {
            return;
        }

        if (String.IsNullOrEmpty(_channelName))
        {
            Log.Verbose(LogGroups.Pubsub, "Unsubscribe attempted for " + _pubnub.PNConfig.UUID + " but channel name is empty - skipping");
            return;
        }

        Log.Verbose(LogGroups.Pubsub, "Unsubscribing " + _pubnub.PNConfig.UUID + " from " + _channelName);

        _pubnub.Unsubscribe()
                .Channels(new List<string> { _channelName, _channelName + Utility.PresenceChannelSuffix })
                .Async((result, status) =>
                {
                    if (status?.AffectedChannels != null && status.AffectedChannels.Contains(_channelName))
                    {
                        Log.Verbose(LogGroups.Pubsub, "Unsubscribe for " + _pubnub.PNConfig.UUID + " with channel " + _channelName + " successful");
                        CleanUp();
                        unsubscribeCallback?.Invoke(!status.Error);
                    }
                    if (status.Error) {
                        Log.Warning(LogGroups.Pubsub, $"Unsubscribe error: {status.StatusCode} {status.ErrorData} {status.Category}");
                    }
                });
    }

    /// <summary>
    /// Requests every occupant of the channel together with its state; HereNowCallbackHandler
    /// applies the result.
    /// </summary>
    private void HereNow()
    {
        if (_pubnub == null)
        {
            return; 
        }

        Log.Verbose(LogGroups.Pubsub, "Calling HereNow for channel " + _channelName);
        _pubnub.HereNow()
            .Channels(new List<string> { _channelName })
            .IncludeUUIDs(true)
            .IncludeState(true)
               .Async(HereNowCallbackHandler);
    }

    /// <summary>
    /// Each occupant with state is decoded and passed through CheckDisplayNames to
    /// HandlePresenceChanged directly, not through PresenceChangedSignal. Occupants without state,
    /// or without an event that parses, are skipped.
    /// </summary>
    private void HereNowCallbackHandler(PNHereNowResult result, PNStatus status)
    {
        _lastPubNubCommuncationTimestamp = DateTime.UtcNow;
        foreach (KeyValuePair<string, PNHereNowChannelData> keyValPair in result.Channels)
        {
            if (keyValPair.Value != null)
            {
                var channelData = keyValPair.Value;
                if (channelData != null && channelData.Occupants != null)
                {
                    Log.Verbose(LogGroups.Pubsub, $"HereNow method responded with {channelData.Occupants.Count} occupants");
                    foreach (var occupant in channelData.Occupants)
                    {
                        string stateStatus = $"HereNow occupant {occupant.UUID} - is state null: {occupant.State == null}";
                        Log.Verbose(LogGroups.Pubsub, stateStatus);

                        if (occupant.State != null)
                        {
                            Dictionary<string, object> presenceState = GetChannelPresenceStateFromCallback(occupant.State as Dictionary<string, object>, channelData.ChannelName);
                            Log.Verbose(LogGroups.Pubsub, "HereNow occupant " + occupant.UUID + " - presence event " + (presenceState.ContainsKey(Event) ? presenceState[Event].ToString() : "None"));
                            PubSubPresence presence = PresenceFromState(presenceState, occupant.UUID);
                            if (presence != null)
                            {
                                CheckDisplayNames(presence, (updatedPresence) =>
                                {
                                    Log.Verbose(LogGroups.Pubsub, $"PubSub HereNow dispatch: {updatedPresence.GetPlayerName(false)} - {updatedPresence.Event} - {updatedPresence.BattleIndex}");
                                    HandlePresenceChanged(updatedPresence);
                                });
                            }
                        }
                    }

                    // One delayed retry is queued while the count is below the limit. Subscribe
                    // resets the count, so each subscription gets one extra call.
                    if (_hereNowRetryCount < PubNubHereNowMaxNumRetries)
                    {
                        _hereNowRetryCount += 1;
                        Log.Verbose(LogGroups.Pubsub, $"Queuing another HereNow call - retry {_hereNowRetryCount}");
                        StartCoroutine(DelayedHereNow());
                    }
                }
            }
        }
    }

    private void SubscribeCallbackHandler(object sender, EventArgs e)
    {
        // The status, message and presence parts of each subscribe event are handled in that
        // order, and any part may be null.
        SubscribeEventEventArgs message = e as SubscribeEventEventArgs;

        if (message.Status != null)
        {
            Log.Verbose(LogGroups.Pubsub, $"PubNub subscribe callback received with operation {message.Status.Operation} in category {message.Status.Category} and code {message.Status.StatusCode}");
            // Only connect, reconnect, access denied and disconnect statuses act. The initial
            // connect does not touch the disconnect count; only a reconnect resets it.
            switch (message.Status.Category)
            {
                case PNStatusCategory.PNConnectedCategory:
                    TryHandleSubscribeSuccess(message.Status.AffectedChannels);
                    break;
                case PNStatusCategory.PNReconnectedCategory:
                    HandleConnectionState(PubSubConnectedState.Connected);
                    break;
                case PNStatusCategory.PNAccessDeniedCategory:
                    TryHandleAccessDenied(message.Status);
                    break;
                case PNStatusCategory.PNDisconnectedCategory:
                    HandleConnectionState(PubSubConnectedState.Disconnected);
                    break;
                default:
                    break;
            }
        }

        TryHandleMessageReceived(message.MessageResult);
        TryHandlePresenceReceived(message.PresenceEventResult);
    }

    /// <summary>
    /// Success is accepted only when the affected channels include the current one, so a connect
    /// for some other channel changes nothing. In battle mode the watchdog is restarted rather than
    /// started a second time.
    /// </summary>
    private void TryHandleSubscribeSuccess(List<string> affectedChannels)
    {
        foreach (string channel in affectedChannels)
        {
            if (_channelName == channel)
            {
                Subscribed = true;
                SubscribeSuccessfulSignal.Dispatch();
                Log.Verbose(LogGroups.Pubsub, "PubNub subscribe marked as successful for channel " + channel);
                _lastPubNubCommuncationTimestamp = DateTime.UtcNow;

                if (_saveManager.IsBattleMode())
                {
                    StopConnectionLostCoroutine();
                    _connectionLostCoroutine = StartCoroutine(CheckForConnectionLost());
                }

                HereNow();
                break;
            }
        }
    }

    private void TryHandleAccessDenied(PNStatus status)
    {
        // Statuses other than 403 are ignored.
        if (status.StatusCode == 403)
        {
            // A 403 on a subscribe that has not yet succeeded retries once with the saved join
            // data. Subscribe finds the channel still set and leaves it before subscribing again.
            // Any other 403, including a second one, leaves the channel.
            if (status.Operation == PNOperationType.PNSubscribeOperation
                && !Subscribed
                && !_subscribeRetried
                && _joinData != null)
            {
                _subscribeRetried = true;
                Subscribe(_joinData);
            }
            else
            {
                Unsubscribe();
            }
        }
    }

    private void TryHandleMessageReceived(PNMessageResult messageResult)
    {
        if (messageResult != null && messageResult.Payload != null)
        {
            try
            {
                // Only payloads for the current channel are handled. Non-string payloads are
                // serialized back to JSON so that MessageReceived always parses a string, and any
                // exception thrown while parsing is logged and the message dropped.
                if (_channelName == messageResult.Channel)
                {
                    MessageReceived(messageResult.Payload is string ? messageResult.Payload.ToString() : _pubnub.JsonLibrary.SerializeToJsonString(messageResult.Payload));
                }
            }
            catch (Exception e)
            {
                Log.Error(LogGroups.Pubsub, $"Failed to parse PubNub message. Incoming payload: {messageResult.Payload}\n\n{e.ToString()}");
            }
        }
    }

    private void TryHandlePresenceReceived(PNPresenceEventResult presenceEvent)
    {
        if (presenceEvent != null && _channelName == presenceEvent.Channel)
        {
            Log.Verbose(LogGroups.Pubsub, "PubNub subscribe callback received with presence event " + presenceEvent.Event + " for UUID " + presenceEvent.UUID);
            _lastPubNubCommuncationTimestamp = DateTime.UtcNow;
            switch (presenceEvent.Event)
            {
                // A leave matters only for players already on the leaderboard; their cached
                // presence is switched to Leave and applied directly.
                case PubNubLeaveEvent:
                    if (PresenceLeaderboard.PlayerExists(presenceEvent.UUID))
                    {
                        if (!_saveManager.IsBattleMode() && _saveManager.GetAnalyticsUserId() == presenceEvent.UUID)
                        {
                            // Ignore the case where we've left the game ourself and have received our own leave event.
                            break;
                        }
                        PubSubPresence presence = PresenceLeaderboard.GetPlayerPresences()[presenceEvent.UUID].Presence;
                        presence.Event = PubSubPresence.PresenceEvent.Leave;
                        HandlePresenceChanged(presence);
                        break;
                    }
                    break;
                case PubNubStateChangeEvent:
                case PubNubTimeoutEvent:
                    // State-change and timeout events are decoded only when they carry state.
                    if (presenceEvent.State != null)
                    {
                        Dictionary<string, object> presenceState = GetChannelPresenceStateFromCallback(presenceEvent.State as Dictionary<string, object>, presenceEvent.Subscription);
                        Log.Verbose(LogGroups.Pubsub, "PubNub subscribe callback for UUID " + presenceEvent.UUID + " - presence event " + (presenceState.ContainsKey(Event) ? presenceState[Event].ToString() : "None"));
                        PubSubPresence presence = PresenceFromState(presenceState, presenceEvent.UUID);
                        if (presence != null)
                        {
                            bool canSendPresenceSignal = true;
                            // A timeout becomes a Leave. It is dropped if the player has no row.
                            // If the state had no battle index (decoded as -1), the row is removed
                            // and nothing is dispatched.
                            if (presenceEvent.Event == PubNubTimeoutEvent)
                            {
                                presence.Event = PubSubPresence.PresenceEvent.Leave;
                                Log.Verbose(LogGroups.Pubsub, "PubSub timeout received: " + presence.PlayerId);
                                if (!PresenceLeaderboard.PlayerExists(presence.PlayerId))
                                {
                                    Log.Verbose(LogGroups.Pubsub, "Skipping presence signal due to PubSub timeout and player " + presence.PlayerId + " missing from existing presence leaderboard");
                                    canSendPresenceSignal = false;
                                }
                                else if (presence.BattleIndex == -1)
                                {
                                    Log.Verbose(LogGroups.Pubsub, $"Skipping presence signal and removing player from leaderboard due to PubSub timeout for player {presence.PlayerId} on battle index {presence.BattleIndex}");
                                    PresenceLeaderboard.RemovePresence(presence);
                                    canSendPresenceSignal = false;
                                }
                            }
                            if (canSendPresenceSignal)
                            {
                                CheckDisplayNames(presence, (updatedPresence) =>
                                {
                                    Log.Verbose(LogGroups.Pubsub, $"PubSub presence dispatch: {updatedPresence.GetPlayerName(false)} - {updatedPresence.Event} - {updatedPresence.BattleIndex}");
                                    PresenceChangedSignal.Dispatch(updatedPresence);
                                });
                            }

                            // This runs whether or not the signal was dispatched: this player's
                            // own timeout in a matchmaker run leaves the game.
                            if (presenceEvent.Event == PubNubTimeoutEvent && _saveManager.GetAnalyticsUserId() == presence.PlayerId && _saveManager.GetRunType() == RunType.Matchmaker)
                            {
                                ConnectionLostLeaveGame();
                            }
                        }
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Resolves the name shown for a presence. Without the display-name authority feature, the
    /// presence passes through unchanged. A player already on the leaderboard takes the cached
    /// name, so the platform lookup runs only for players not yet on the board. If the platform
    /// reports the name invalid, it is replaced with GetPlayerName(true). onComplete may run later,
    /// after the platform reply.
    /// </summary>
    private void CheckDisplayNames(PubSubPresence presence, Action<PubSubPresence> onComplete)
    {
        if (!AppManager.PlatformServices.SupportsFeature(PlatformFeature.DisplayNameAuthority))
        {
            onComplete?.Invoke(presence);
            return;
        }

        Log.Verbose(LogGroups.Pubsub, $"PubSub presence checking display name: {presence.GetPlayerName(false)} - {presence.Event} - {presence.BattleIndex}");
        if (PresenceLeaderboard.PlayerExists(presence.PlayerId))
        {
            PubSubPresence presenceCached = PresenceLeaderboard.GetPlayerPresences()[presence.PlayerId].Presence;
            presence.SetPlayerFriendlyName(presenceCached.GetPlayerName(false));
            onComplete?.Invoke(presence);
            return;
        }

        Dictionary<string, string> accountNames = new();
        accountNames.Add(presence.PlayerId, presence.GetPlayerName(false));
        AppManager.PlatformServices.MultiplayerActivity.GetInvalidNames(accountNames, (success, invalidNames) =>
        {
            if (success && invalidNames != null && invalidNames.Length > 0)
            {
                if (Array.Exists(invalidNames, (n) => n == presence.GetPlayerName(false)))
                {
                    presence.SetPlayerFriendlyName(presence.GetPlayerName(true));
                }
            }

            onComplete?.Invoke(presence);
        });
    }

    /// <summary>
    /// Example with the limit of 4: the first disconnect dispatches Disconnected, the second and
    /// third do nothing, and the fourth and each later one leave the game when in battle mode. A
    /// reconnect resets the count to zero and dispatches Connected.
    /// </summary>
    private void HandleConnectionState(PubSubConnectedState connectedState)
    {
        switch(connectedState)
        {
            case PubSubConnectedState.Disconnected:
                _connectionDisconnectedCount += 1;
                if (_connectionDisconnectedCount == 1)
                {
                    ConnectionStateSignal.Dispatch(PubSubConnectedState.Disconnected);
                }
                else if (_connectionDisconnectedCount >= ConnectionDisconnectMax && _saveManager.IsBattleMode())
                {
                    ConnectionLostLeaveGame();
                }
                break;

            case PubSubConnectedState.Connected:
                _connectionDisconnectedCount = 0;
                ConnectionStateSignal.Dispatch(PubSubConnectedState.Connected);
                break;
        }
    }

    private IEnumerator DelayedHereNow()
    {
        // To give server time to process PubNub messages for Subscribe and Join
        yield return CoreUtil.WaitForSecondsOrBreak(PubNubHereNowRetryDelay);
        HereNow();

        yield break;
    }

    /// <summary>
    /// State may arrive wrapped in a dictionary keyed by channel name. This unwraps that level when
    /// present and otherwise returns the dictionary as is. If the channel entry is not a
    /// dictionary, the result is null.
    /// </summary>
    private Dictionary<string, object> GetChannelPresenceStateFromCallback(Dictionary<string, object> sourceState, string channelName)
    {
        Dictionary<string, object> presenceStateData = new();
        if (sourceState.ContainsKey(channelName))
        {
            presenceStateData = sourceState[channelName] as Dictionary<string, object>;
        }
        else
        {
            presenceStateData = sourceState;
        }
        return presenceStateData;
    }

    private void MessageReceived(string message)
    {
        // The JSON is parsed once as BackendMessage to read its type and then again as the
        // specific type. Unknown types are ignored but still refresh the communication timestamp.
        var baseMessage = JsonUtility.FromJson<BackendMessage>(message);
        _lastPubNubCommuncationTimestamp = DateTime.UtcNow;

        switch (baseMessage.MessageType)
        {
            case "battlePlayerJoin":
                BattlePlayerJoinMessage battlePlayerMessage = JsonUtility.FromJson<BattlePlayerJoinMessage>(message);
                Log.Verbose(LogGroups.Pubsub, $"PubNub {baseMessage.MessageType} message received with StartTime: {battlePlayerMessage?.Payload?.StartTime}");
                if (battlePlayerMessage?.Payload != null)
                {
                    _battleModeManager.SyncBattleModeTimer(battlePlayerMessage.Payload.StartTime);
                }
                break;

            case "battleTimerReset":
                var battleTimerResetMessage = JsonUtility.FromJson<BattleTimerResetMessage>(message);
                Log.Verbose(LogGroups.Pubsub, $"PubNub {baseMessage.MessageType} message received when BattleModeLevelIndex is {_battleModeManager.BattleModeLevelIndex}");
                // A timer reset takes effect only at level index 0.
                if (_battleModeManager.BattleModeLevelIndex == 0)
                {
                    _battleModeManager.ResetBattleMode();
                }
                break;

            case "emote":
                var emoteMessage = JsonUtility.FromJson<EmoteMessage>(message);
                var playerName = DecodePlayerName(emoteMessage.PlayerName);
                Log.Verbose(LogGroups.Pubsub, $"PubNub {baseMessage.MessageType} message received from {playerName} for emote {emoteMessage.Emote}");
                // Emotes whose decoded name equals this player's friendly name are skipped, since
                // PublishEmoteMessage already passed them on locally.
                if (_saveManager.GetAnalyticsUserFriendlyName() != playerName)
                {
                    _gameStateManager.EmoteMessageReceived(new EmoteMessage(emoteMessage.Emote, playerName));
                }
                break;

            case "battleChallengeLeaderboard":
                BattleModeLeaderboardMessage leaderboardMessage = JsonUtility.FromJson<BattleModeLeaderboardMessage>(message);
                Log.Verbose(LogGroups.Pubsub, $"PubNub {baseMessage.MessageType} message received for challenge {leaderboardMessage?.Payload?.ChallengeId}");
                if (leaderboardMessage?.Payload?.Entries != null)
                {
                    PresenceLeaderboard.UpdatePresenceEntriesRank(leaderboardMessage.Payload.Entries, _saveManager.GetAnalyticsUserId());
                    // The timer is synced only when the message carries a non-default StartTime.
                    if (leaderboardMessage.Payload.StartTime != default(DateTime))
                    {
                        _battleModeManager.SyncBattleModeTimer(leaderboardMessage.Payload.StartTime);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Returns null when the state is null or lacks an event name that parses as PresenceEvent.
    /// Missing numbers default to 0, BattleIndex to -1, and the player id falls back to the decoded
    /// name. Example: {"event":"BattleStart","name":"65.98","score":12} gives index -1, name and id
    /// "Ab" under an ASCII-compatible encoding, score 12, HP 0 and both flags false.
    /// Convert.ToInt32 throws on values that are not numeric.
    /// </summary>
    private PubSubPresence PresenceFromState(Dictionary<string, object> state, string statePresenceUUID)
    {
        if (state != null)
        {
            PubSubPresence presence = new PubSubPresence();
            presence.BattleIndex = state.ContainsKey(BattleIndex) ? Convert.ToInt32(state[BattleIndex]) : -1;
            presence.SetPlayerFriendlyName(state.ContainsKey(Name) ? DecodePlayerName(state[Name].ToString()) : null);
            presence.PlayerId = state.ContainsKey(PlayerId) ? state[PlayerId].ToString() : presence.GetPlayerName(false);
            presence.RunId = state.ContainsKey(RunId) ? state[RunId].ToString() : null;
            presence.TrainHP = state.ContainsKey(TrainHP) ? Convert.ToInt32(state[TrainHP]) : 0;
            presence.MaxTrainHP = state.ContainsKey(MaxTrainHP) ? Convert.ToInt32(state[MaxTrainHP]) : 0;
            presence.Score = state.ContainsKey(Score) ? Convert.ToInt32(state[Score]) : 0;
            presence.CurrentBranch = state.ContainsKey(CurrentBranch) ? Convert.ToInt32(state[CurrentBranch]) : 0;
            bool isAbandonNonCombat = false;
            if (state.ContainsKey(IsAbandonNonCombat))
            {
                Boolean.TryParse(state[IsAbandonNonCombat].ToString(), out isAbandonNonCombat);
            }
            presence.IsAbandonNonCombat = isAbandonNonCombat;
            bool isVictorious = false;
            if (state.ContainsKey(IsVictorious))
            {
                Boolean.TryParse(state[IsVictorious].ToString(), out isVictorious);
            }
            presence.IsVictorious = isVictorious;
            // IsCurrentPlayer compares the event UUID, not the decoded player id.
            presence.IsCurrentPlayer = statePresenceUUID == _saveManager?.GetAnalyticsUserId();

            PubSubPresence.PresenceEvent presenceEvent;
            if (state.ContainsKey(Event) && Enum.TryParse(state[Event].ToString(), out presenceEvent))
            {
                presence.Event = presenceEvent;
                return presence;
            }
        }

        return null;
    }

    /// <summary>
    /// Battle-mode watchdog: every 10 seconds, once the run has started, it leaves the game if
    /// nothing has arrived for the battle duration plus the 30-second buffer. A 300 s battle gives
    /// up after 330 s of silence, noticed within a further 10 s. It ends after triggering, and
    /// CleanUp or a new subscribe success stops it.
    /// </summary>
    private IEnumerator CheckForConnectionLost()
    {
        while (true)
        {
            if (_saveManager.BattleModeRunHasStarted())
            {
                float battleModeDuration = _saveManager.GetBalanceData().GetBattleModeDuration(_battleModeManager.BattleModeLevelIndex);
                if (DateTime.UtcNow > _lastPubNubCommuncationTimestamp.AddSeconds(battleModeDuration + _connectionLostBufferSeconds))
                {
                    ConnectionLostLeaveGame();

                    yield break;
                }
            }

            yield return CoreUtil.WaitForSecondsOrBreak(10f);
        }
    }

    /// <summary>
    /// Used by the watchdog, by repeated disconnects and by this player's own timeout.
    /// </summary>
    private void ConnectionLostLeaveGame()
    {
        TimeoutLeaveGame = true;
        _gameStateManager.LeaveGame();
        _screenManager.ReturnToMainMenu();
    }

    private void StopConnectionLostCoroutine()
    {
        if (_connectionLostCoroutine != null)
        {
            StopCoroutine(_connectionLostCoroutine);
            _connectionLostCoroutine = null;
        }
    }

    /// <summary>
    /// Writes the name's bytes in the platform default encoding as decimals joined with dots, so
    /// "Ab" becomes "65.98" under an ASCII-compatible encoding; null gives an empty string.
    /// </summary>
    private string EncodePlayerName(string playerName)
    {
        if(playerName == null) return string.Empty;
        return String.Join(PlayerNameEncodeSeparator, System.Text.Encoding.Default.GetBytes(playerName));
    }

    /// <summary>
    /// Reverses EncodePlayerName. Empty pieces are dropped, so "" gives "", and any piece that is
    /// not a number from 0 to 255 makes byte.Parse throw.
    /// </summary>
    private string DecodePlayerName(string playerName)
    {
        if(playerName == null) return string.Empty;
        return System.Text.Encoding.Default.GetString(Array.ConvertAll(playerName.Split(new[] { PlayerNameEncodeSeparator }, StringSplitOptions.RemoveEmptyEntries), byte.Parse));
    }
}
