using System;
using System.Collections.Generic;
using System.Text;
using LansaLix;
using LansaLix.Logging;
using LansaLix.Networking;
using UnityEngine;

/// <summary>
/// The game's client for its backend API. Every call goes through NetworkCaller to
/// {EnvironmentConfig.ApiRoot}/{EnvironmentConfig.ApiVersion}/{route}[/param][?query], carries the
/// bearer token once GetAuthorizationToken has stored one, and hands the parsed reply to
/// onSuccess or the error snapshot to onFailure. Replies are JSON written for JsonUtility into the
/// data classes (ChallengeData, RunAggregateData ...). Challenge replies carry the server time,
/// which keeps the clock skew used by GetUtcNowWithSkew.
///
/// Routes:
///   POST auth                              ApiAuthorizationData -> ApiTokenData
///   GET  start                             StartUpData
///   POST save?mode=&amp;crossNetworkPlay=      RunAggregateData -> the stored run
///   GET  gameruns/{userId}/{runId}         RunAggregateData (?migration=)
///   GET  gameruns/{runId}                  RunAggregateData (?markViewed=)
///   GET  gameruns?userId=&amp;page=&amp;count=&amp;sort=&amp;direction=   RunAggregateDatas
///   GET  etl/{userId}                      RunListData (run ids to copy into the local history)
///   POST etl/{userId}/complete             marks that copy finished
///   GET  share/{code}                      ChallengeData
///   POST shares                            ShareCodeData -> ChallengeData with its new share code
///   GET  challenge/{id}                    ChallengeData
///   GET  challenge/current                 ChallengeData (?yesterday=&amp;queueOfflineRun=&amp;dlc=)
///   GET  challenge/current/channel         ChallengeData holding the pub/sub channel (?excludeCrossPlay=&amp;dlc=)
///   GET  challenges                        ChallengeDataArray (?includeCharacterCampaign=)
///   GET  results/{runType}/{id}            ChallengeResultsData
///   POST leaderboard/{runType}/{id}?page=&amp;count=&amp;player=&amp;excludeCrossPlay=   FriendIdsWrapper or nothing -> ChallengeLeaderboardData
///   POST battle[/{shareCode}]              BattleStartData -> ChallengeData
///   POST feedback, POST errors             multipart: "content" JSON plus the attached files
///   GET  patchnotes[/{build}]              PatchNotes
///   POST stats                             FriendIdsWrapper -> PlayerStatsArray
///   POST playerswithruns                   FriendIdsWrapper -> FriendIdsWrapper
/// </summary>
public static class HadesNetworkCaller
{
    /// <summary>
    /// The field a run listing is ordered by. The names are also the run-history database's
    /// column names, which the local listing puts straight into its ORDER BY.
    /// </summary>
    public enum SortFieldName
    {
        SaveDate,
        Score,
    }

    /// <summary>
    /// The names double as the SQL keywords of the local listing.
    /// </summary>
    public enum SortDirection
    {
        Asc,
        Desc,
    }

    /// <summary>
    /// How the server files an uploaded run. Default takes the run's own public flag, Normal and
    /// PUBLIC file it as public, PRIVATE as private, and UserPrivacySetting leaves it to the
    /// player's privacy setting on the server.
    /// </summary>
    public enum SaveMode
    {
        Default,
        Normal,
        UserPrivacySetting,
        PUBLIC,
        PRIVATE,
    }

    /// <summary>
    /// True from the moment a token request is sent until its reply (or failure) arrives.
    /// </summary>
    public static bool _tokenRequestInProgress;

    /// <summary>
    /// The bearer token of the backend session; null or empty until the first login succeeds.
    /// </summary>
    public static string AuthorizationToken { get; private set; }

    /// <summary>
    /// Server clock minus local UTC clock, measured from the server time in challenge replies.
    /// </summary>
    private static TimeSpan _clockSkew = TimeSpan.Zero;
    private static bool _hasClockSkew;

    /// <summary>
    /// Seconds a cached reply stays valid, and how many replies a route keeps.
    /// </summary>
    private const int ChallengeCacheSeconds = 60;
    private const int RunCacheSeconds = 300;
    private const int BattleJoinCacheSeconds = 10;
    private const int CacheCount = 20;

    /// <summary>
    /// A transient upload failure (timeout or 503) is tried again this many times when the caller
    /// allows retries.
    /// </summary>
    private const int UploadRetries = 1;

    #region Session

    public static void SetAuthorizationToken(string token)
    {
        AuthorizationToken = token;
    }

    /// <summary>
    /// Logs in with the platform identity (and session ticket, when the platform has one) and
    /// returns the session token; storing it is up to the caller (SetAuthorizationToken).
    /// </summary>
    public static void GetAuthorizationToken(ApiAuthorizationData apiAuthorizationData, Action<ApiTokenData> onSuccess,
        Action<NetworkErrorInformation> onFailure = null, bool runAsync = true, bool wasExplicitUserAction = false)
    {
        _tokenRequestInProgress = true;
        Send(true, ApiNetworkRoute.Auth, null, apiAuthorizationData, null,
            text =>
            {
                _tokenRequestInProgress = false;
                ApiTokenData tokenData = Parse<ApiTokenData>(text);
                if (tokenData == null || string.IsNullOrEmpty(tokenData.GetToken()))
                {
                    Log.Error(LogGroups.Network, "Login reply holds no token: " + text);
                    onFailure?.Invoke(default(NetworkErrorInformation));
                    return;
                }
                onSuccess?.Invoke(tokenData);
            },
            error =>
            {
                _tokenRequestInProgress = false;
                Log.Warning(LogGroups.Network, "Login failed (" + error.responseCode + ")");
                onFailure?.Invoke(error);
            },
            runAsync, wasExplicitUserAction, authorized: false);
    }

    /// <summary>
    /// The last connectivity result: the platform's offline check, or a 503 / timeout reply.
    /// </summary>
    public static bool IsNetworkOffline()
    {
        return NetworkCaller.NetworkOffline;
    }

    /// <summary>
    /// UTC now on the server's clock, as far as the replies so far have shown it.
    /// </summary>
    public static DateTime GetUtcNowWithSkew()
    {
        return DateTime.UtcNow + _clockSkew;
    }

    public static void GetStartUpData(Action<StartUpData> onSuccess, Action<NetworkErrorInformation> onFailure = null)
    {
        SendParsed(false, ApiNetworkRoute.Start, null, null, onSuccess, onFailure, true, false);
    }

    public static void GetPatchNotes(string buildNumber, Action<PatchNotes> onSuccess, Action<NetworkErrorInformation> onFailure,
        bool ignoreConnectionError = false)
    {
        Send(false, ApiNetworkRoute.Patchnotes, Escape(buildNumber), null, null,
            text => Deliver(text, onSuccess, onFailure),
            error =>
            {
                // Without a connection there are simply no notes to show; that is not reported
                // as a failure of its own.
                if (ignoreConnectionError && error.IsNoNetworkConnectivity())
                {
                    Log.Verbose(LogGroups.Network, "Patch notes skipped: no connection");
                }
                onFailure?.Invoke(error);
            }, true, false);
    }

    #endregion

    #region Runs

    /// <summary>
    /// Uploads a finished run. The reply is the run as the server stored it.
    /// </summary>
    public static void UploadPlayerSaveFile(RunAggregateData runAggregateData, SaveMode saveMode, Action<string> onSuccess,
        Action<NetworkErrorInformation> onFailure, bool supportsRetry = false, bool supportsCrossNetworkPlay = false)
    {
        var query = new QueryBuilder();
        query.Add("mode", saveMode.ToString());
        // Only platforms with a cross-network toggle send the player's choice; the server treats
        // the others as cross-network.
        if (supportsCrossNetworkPlay && PreferencesManager.Instance != null)
        {
            query.Add("crossNetworkPlay", PreferencesManager.Instance.CrossNetworkPlayEnabled);
        }
        UploadPlayerSaveFileAttempt(runAggregateData, query.ToString(), onSuccess, onFailure, supportsRetry ? UploadRetries : 0);
    }

    private static void UploadPlayerSaveFileAttempt(RunAggregateData runAggregateData, string routeParam, Action<string> onSuccess,
        Action<NetworkErrorInformation> onFailure, int retriesLeft)
    {
        Send(true, ApiNetworkRoute.Save, routeParam, runAggregateData, null,
            text =>
            {
                Log.Verbose(LogGroups.Network, "Uploaded run " + runAggregateData.GetID());
                onSuccess?.Invoke(text);
            },
            error =>
            {
                if (retriesLeft > 0 && (error.IsTimeout() || error.IsServiceUnavailable()))
                {
                    Log.Warning(LogGroups.Network, "Run upload failed (" + error.responseCode + "), trying again");
                    UploadPlayerSaveFileAttempt(runAggregateData, routeParam, onSuccess, onFailure, retriesLeft - 1);
                    return;
                }
                onFailure?.Invoke(error);
            }, true, false);
    }

    /// <summary>
    /// A run of the given player. forMigration asks for the run while copying the player's
    /// history, private runs included; a background request runs without blocking and logs its
    /// failure quietly.
    /// </summary>
    public static void GetGameRun(string userId, string runId, Action<RunAggregateData> onSuccess, Action<NetworkErrorInformation> onFailure,
        bool runAsync = false, bool forMigration = false, bool isBackgroundRequest = false)
    {
        var query = new QueryBuilder();
        if (forMigration)
        {
            query.Add("migration", true);
        }
        Send(false, ApiNetworkRoute.Gameruns, Escape(userId) + "/" + Escape(runId) + query, null, null,
            text => DeliverRun(text, onSuccess, onFailure),
            error =>
            {
                LogFailure("GetGameRun " + runId, error, isBackgroundRequest);
                onFailure?.Invoke(error);
            },
            runAsync || isBackgroundRequest, false, cacheTtl: RunCacheSeconds);
    }

    /// <summary>
    /// A run by id alone (shared run links). autoMarkViewed counts this as a view of the run on
    /// the server; forceRequest skips the reply cache.
    /// </summary>
    public static void GetGameRun(string runId, Action<RunAggregateData> onSuccess, Action<NetworkErrorInformation> onFailure,
        bool forceRequest = false, bool autoMarkViewed = true)
    {
        var query = new QueryBuilder();
        query.Add("markViewed", autoMarkViewed);
        Send(false, ApiNetworkRoute.Gameruns, Escape(runId) + query, null, null,
            text => DeliverRun(text, onSuccess, onFailure),
            error =>
            {
                LogFailure("GetGameRun " + runId, error, false);
                onFailure?.Invoke(error);
            },
            true, true, cacheTtl: forceRequest ? 0 : RunCacheSeconds);
    }

    /// <summary>
    /// One page (1-based) of a player's runs. Each run arrives as JSON text and is also parsed
    /// into GetRuns().
    /// </summary>
    public static void GetGameRuns(string userId, int page, int numPerPage, SortFieldName sortFieldName, SortDirection sortDirection,
        Action<RunAggregateDatas> onSuccess, Action<NetworkErrorInformation> onFailure, bool runAsync = false, bool forMigration = false,
        bool suppressGlobalErrorResponse = false, bool suppressDownloadNotification = false)
    {
        var query = new QueryBuilder();
        query.Add("userId", userId);
        query.Add("page", page);
        query.Add("count", numPerPage);
        query.Add("sort", sortFieldName.ToString());
        query.Add("direction", sortDirection.ToString());
        if (forMigration)
        {
            query.Add("migration", true);
        }
        if (!suppressDownloadNotification)
        {
            Log.Debug(LogGroups.Network, $"Downloading runs of {userId}, page {page}");
        }
        Send(false, ApiNetworkRoute.Gameruns, query.ToString(), null, null,
            text =>
            {
                RunAggregateDatas runs = Parse<RunAggregateDatas>(text);
                if (runs == null)
                {
                    onFailure?.Invoke(default(NetworkErrorInformation));
                    return;
                }
                string[] runTexts = runs.GetRunsAsStrings() ?? new string[0];
                var parsed = new List<RunAggregateData>(runTexts.Length);
                foreach (string runText in runTexts)
                {
                    RunAggregateData run = ParseRun(runText);
                    if (run != null)
                    {
                        parsed.Add(run);
                    }
                }
                runs.SetRuns(parsed.ToArray());
                onSuccess?.Invoke(runs);
            },
            error =>
            {
                LogFailure("GetGameRuns", error, suppressGlobalErrorResponse);
                onFailure?.Invoke(error);
            },
            runAsync, false);
    }

    /// <summary>
    /// The ids of the player's runs held online, to be copied into the local run history.
    /// </summary>
    public static void GetGameRunIdsToSync(string userId, Action<RunListData> onSuccess, Action<NetworkErrorInformation> onFailure,
        bool suppressGlobalErrorResponse = false)
    {
        Send(false, ApiNetworkRoute.Etl, Escape(userId), null, null,
            text => Deliver(text, onSuccess, onFailure),
            error =>
            {
                LogFailure("GetGameRunIdsToSync", error, suppressGlobalErrorResponse);
                onFailure?.Invoke(error);
            }, true, false);
    }

    /// <summary>
    /// Tells the server the player's online runs are now all held locally.
    /// </summary>
    public static void SetGameRunSyncComplete(string userId, Action<string> onSuccess, Action<NetworkErrorInformation> onFailure,
        bool suppressGlobalErrorResponse = false)
    {
        Send(true, ApiNetworkRoute.Etl, Escape(userId) + "/complete", null, null,
            text => onSuccess?.Invoke(text),
            error =>
            {
                LogFailure("SetGameRunSyncComplete", error, suppressGlobalErrorResponse);
                onFailure?.Invoke(error);
            }, true, false);
    }

    #endregion

    #region Challenges

    public static void GetChallenge(string challengeId, Action<ChallengeData> onSuccess, Action<NetworkErrorInformation> onFailure,
        bool forceRequest = false)
    {
        Send(false, ApiNetworkRoute.Challenge, Escape(challengeId), null, null,
            text => DeliverChallenge(text, onSuccess, onFailure),
            onFailure, true, true, cacheTtl: forceRequest ? 0 : ChallengeCacheSeconds);
    }

    /// <summary>
    /// Today's (or yesterday's) daily challenge. queueOfflineRun puts the player in the queue of
    /// the daily's run; useDlcAvailableWhenStartingRun tells the server which DLC the player can
    /// bring.
    /// </summary>
    public static void GetCurrentChallenge(Action<ChallengeData> onSuccess, Action<NetworkErrorInformation> onFailure,
        bool yesterdaysChallenge = false, bool queueOfflineRun = false, bool useDlcAvailableWhenStartingRun = false)
    {
        var query = new QueryBuilder();
        query.Add("yesterday", yesterdaysChallenge);
        query.Add("queueOfflineRun", queueOfflineRun);
        query.Add("dlc", useDlcAvailableWhenStartingRun);
        Send(false, ApiNetworkRoute.Challenge, "current" + query, null, null,
            text => DeliverChallenge(text, onSuccess, onFailure),
            onFailure, true, true);
    }

    /// <summary>
    /// The pub/sub channel the server puts this player in for today's daily challenge.
    /// </summary>
    public static void GetCurrentChallengeChannel(Action<string> onSuccess, Action<NetworkErrorInformation> onFailure,
        bool runAsync = true, bool excludeCrossPlay = false, bool useDlcAvailableWhenStartingRun = false)
    {
        var query = new QueryBuilder();
        query.Add("excludeCrossPlay", excludeCrossPlay);
        query.Add("dlc", useDlcAvailableWhenStartingRun);
        Send(false, ApiNetworkRoute.Challenge, "current/channel" + query, null, null,
            text => DeliverChallenge(text, challenge =>
            {
                if (string.IsNullOrEmpty(challenge.GetPubSubChannel()))
                {
                    Log.Error(LogGroups.Network, "Daily challenge channel reply holds no channel: " + text);
                    onFailure?.Invoke(default(NetworkErrorInformation));
                    return;
                }
                onSuccess?.Invoke(challenge.GetPubSubChannel());
            }, onFailure),
            onFailure, runAsync, true);
    }

    public static void GetFeaturedCustomChallenges(Action<ChallengeDataArray> onSuccess, Action<NetworkErrorInformation> onFailure,
        bool logSignal = false, bool includeCharacterCampaign = false)
    {
        var query = new QueryBuilder();
        query.Add("includeCharacterCampaign", includeCharacterCampaign);
        Send(false, ApiNetworkRoute.Challenges, query.ToString(), null, null,
            text =>
            {
                if (logSignal)
                {
                    Log.Debug(LogGroups.Network, "Featured challenges: " + text);
                }
                ChallengeDataArray challenges = Parse<ChallengeDataArray>(text);
                if (challenges == null)
                {
                    onFailure?.Invoke(default(NetworkErrorInformation));
                    return;
                }
                MeasureSkew(challenges.firstChallengeData);
                onSuccess?.Invoke(challenges);
            },
            error =>
            {
                if (logSignal)
                {
                    Log.Debug(LogGroups.Network, $"Featured challenges failed: {error.responseCode} {error.response}");
                }
                onFailure?.Invoke(error);
            }, true, true);
    }

    /// <summary>
    /// The challenge behind a share code.
    /// </summary>
    public static void GetSharedRun(string sharecode, Action<ChallengeData> onSuccess, Action<NetworkErrorInformation> onFailure,
        bool forceRequest = false, bool logSignal = false)
    {
        Send(false, ApiNetworkRoute.Share, Escape(sharecode), null, null,
            text =>
            {
                if (logSignal)
                {
                    Log.Debug(LogGroups.Network, $"Shared run {sharecode}: {text}");
                }
                DeliverChallenge(text, onSuccess, onFailure);
            },
            error =>
            {
                if (logSignal)
                {
                    Log.Debug(LogGroups.Network, $"Shared run {sharecode} failed: {error.responseCode} {error.response}");
                }
                onFailure?.Invoke(error);
            },
            true, true, cacheTtl: forceRequest ? 0 : ChallengeCacheSeconds);
    }

    /// <summary>
    /// Publishes a custom challenge; the reply is the challenge with its new share code.
    /// </summary>
    public static void SaveShareCodeData(ShareCodeData shareCodeData, Action<ChallengeData> onSuccess, Action<NetworkErrorInformation> onFailure,
        bool runAsync = true)
    {
        Send(true, ApiNetworkRoute.Shares, null, shareCodeData, null,
            text => DeliverChallenge(text, onSuccess, onFailure),
            onFailure, runAsync, true);
    }

    public static void GetChallengeResults(RunType runType, string challengeId, Action<ChallengeResultsData> onSuccess,
        Action<NetworkErrorInformation> onFailure = null)
    {
        Send(false, ApiNetworkRoute.Results, runType + "/" + Escape(challengeId), null, null,
            text => Deliver(text, onSuccess, onFailure),
            onFailure, true, false);
    }

    /// <summary>
    /// One page (1-based) of a challenge's leaderboard. With a playerIdFilter the server picks the
    /// page holding that player; with friendIds only those players are ranked.
    /// </summary>
    public static void GetChallengeLeaderboard(RunType challengeType, string challengeId, string playerIdFilter, string[] friendIds,
        int page, int maxRows, Action<ChallengeLeaderboardData> onSuccess, Action<NetworkErrorInformation> onFailure,
        bool runAsync = true, bool excludeCrossPlay = false)
    {
        var query = new QueryBuilder();
        query.Add("page", page);
        query.Add("count", maxRows);
        if (!string.IsNullOrEmpty(playerIdFilter))
        {
            query.Add("player", playerIdFilter);
        }
        query.Add("excludeCrossPlay", excludeCrossPlay);
        object friends = friendIds != null ? new FriendIdsWrapper(friendIds) : null;
        Send(true, ApiNetworkRoute.Leaderboard, challengeType + "/" + Escape(challengeId) + query, friends, null,
            text => Deliver(text, onSuccess, onFailure),
            onFailure, runAsync, true);
    }

    /// <summary>
    /// Matchmaking: puts the player in the next Hell Rush battle.
    /// </summary>
    public static void JoinBattleChallenge(BattleStartData battleStartData, Action<ChallengeData> onSuccess, Action<NetworkErrorInformation> onFailure,
        bool forceRequest = false)
    {
        Send(true, ApiNetworkRoute.Battle, null, battleStartData, null,
            text => DeliverChallenge(text, onSuccess, onFailure),
            onFailure, true, true, cacheTtl: forceRequest ? 0 : BattleJoinCacheSeconds);
    }

    /// <summary>
    /// Joins the battle played on the share code in battleStartData.
    /// </summary>
    public static void JoinSharecodeBattleChallenge(BattleStartData battleStartData, Action<ChallengeData> onSuccess,
        Action<NetworkErrorInformation> onFailure, bool forceRequest = false)
    {
        Send(true, ApiNetworkRoute.Battle, Escape(battleStartData.GetShareCode()), battleStartData, null,
            text => DeliverChallenge(text, onSuccess, onFailure),
            onFailure, true, true, cacheTtl: forceRequest ? 0 : BattleJoinCacheSeconds);
    }

    #endregion

    #region Reports

    public static void SaveFeedback(FeedbackData feedbackData, List<FormDataFile> formDataFiles)
    {
        Send(true, ApiNetworkRoute.Feedback, null, feedbackData, formDataFiles ?? new List<FormDataFile>(),
            text => Log.Debug(LogGroups.Network, "Feedback sent"),
            error => Log.Error(LogGroups.Network, $"Feedback could not be sent: {error.responseCode} {error.response}"),
            true, true);
    }

    public static void SaveErrorTracking(ErrorTrackingData errorTrackingData, List<FormDataFile> formDataFiles)
    {
        Send(true, ApiNetworkRoute.Errors, null, errorTrackingData, formDataFiles ?? new List<FormDataFile>(),
            text => Log.Debug(LogGroups.Network, "Error report sent"),
            // Not logged as an error: that could raise another error report.
            error => Log.Warning(LogGroups.Network, $"Error report could not be sent: {error.responseCode} {error.response}"),
            true, false);
    }

    #endregion

    #region Player stats

    /// <summary>
    /// Which of the given players have runs on the server.
    /// </summary>
    public static void GetPlayersWithRuns(string[] friendIds, Action<FriendIdsWrapper> onSuccess, Action<NetworkErrorInformation> onFailure,
        bool runAsync = true, bool wasExplicitUserAction = false)
    {
        Send(true, ApiNetworkRoute.PlayersWithRuns, null, new FriendIdsWrapper(friendIds), null,
            text => Deliver(text, onSuccess, onFailure),
            onFailure, runAsync, wasExplicitUserAction);
    }

    public static void GetPlayerStats(string[] friendIds, Action<PlayerStatsArray> onSuccess, Action<NetworkErrorInformation> onFailure,
        bool runAsync = true, bool wasExplicitUserAction = false)
    {
        Send(true, ApiNetworkRoute.Stats, null, new FriendIdsWrapper(friendIds), null,
            text => Deliver(text, onSuccess, onFailure),
            onFailure, runAsync, wasExplicitUserAction);
    }

    #endregion

    #region Plumbing

    private static void Send(bool post, ApiNetworkRoute route, string routeParam, object toSend, List<FormDataFile> formDataFiles,
        Action<string> onSuccess, Action<NetworkErrorInformation> onFailure, bool runAsync, bool wasExplicitUserAction,
        int cacheTtl = 0, bool authorized = true)
    {
        var request = new NetworkCaller.NetworkRequest
        {
            route = route,
            authorizationToken = authorized ? AuthorizationToken : null,
            toSend = toSend,
            routeParam = routeParam,
            version = AppManager.EnvironmentConfig?.ApiVersion,
            onSuccess = onSuccess,
            onFailure = onFailure,
            runAsync = runAsync,
            formDataFiles = formDataFiles,
            cachePolicy = new NetworkCaller.CachePolicy { ttl = cacheTtl, count = CacheCount },
            wasExplicitUserAction = wasExplicitUserAction,
        };

        if (post)
        {
            NetworkCaller.Post(request);
        }
        else
        {
            NetworkCaller.Get(request);
        }
    }

    private static void SendParsed<T>(bool post, ApiNetworkRoute route, string routeParam, object toSend, Action<T> onSuccess,
        Action<NetworkErrorInformation> onFailure, bool runAsync, bool wasExplicitUserAction) where T : class
    {
        Send(post, route, routeParam, toSend, null, text => Deliver(text, onSuccess, onFailure), onFailure, runAsync, wasExplicitUserAction);
    }

    /// <summary>
    /// Null when the text is empty or not JSON of T.
    /// </summary>
    private static T Parse<T>(string text) where T : class
    {
        if (string.IsNullOrEmpty(text))
        {
            return null;
        }
        try
        {
            return JsonUtility.FromJson<T>(text);
        }
        catch (Exception e)
        {
            Log.Error(LogGroups.Network, $"Could not read {typeof(T).Name} from reply: {text}\n{e.Message}");
            return null;
        }
    }

    private static RunAggregateData ParseRun(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return null;
        }
        RunAggregateData run = ScriptableObject.CreateInstance<RunAggregateData>();
        try
        {
            JsonUtility.FromJsonOverwrite(text, run);
            return run;
        }
        catch (Exception e)
        {
            Log.Error(LogGroups.Network, $"Could not read a run from reply: {text}\n{e.Message}");
            return null;
        }
    }

    /// <summary>
    /// A reply that cannot be read goes to onFailure with an empty error (no status code).
    /// </summary>
    private static void Deliver<T>(string text, Action<T> onSuccess, Action<NetworkErrorInformation> onFailure) where T : class
    {
        T data = Parse<T>(text);
        if (data == null)
        {
            onFailure?.Invoke(default(NetworkErrorInformation));
            return;
        }
        onSuccess?.Invoke(data);
    }

    private static void DeliverRun(string text, Action<RunAggregateData> onSuccess, Action<NetworkErrorInformation> onFailure)
    {
        RunAggregateData run = ParseRun(text);
        if (run == null)
        {
            onFailure?.Invoke(default(NetworkErrorInformation));
            return;
        }
        onSuccess?.Invoke(run);
    }

    private static void DeliverChallenge(string text, Action<ChallengeData> onSuccess, Action<NetworkErrorInformation> onFailure)
    {
        ChallengeData challenge = Parse<ChallengeData>(text);
        if (challenge == null)
        {
            onFailure?.Invoke(default(NetworkErrorInformation));
            return;
        }
        MeasureSkew(challenge);
        onSuccess?.Invoke(challenge);
    }

    /// <summary>
    /// Takes the server's clock from a challenge reply. A reply served from the cache carries an
    /// older server time, so it reads as a smaller skew; the largest reading is therefore the
    /// freshest one and is kept.
    /// </summary>
    private static void MeasureSkew(ChallengeData challenge)
    {
        if (challenge == null || challenge.GetServerTimeInSeconds() <= 0)
        {
            return;
        }
        DateTime serverNow = DateTimeOffset.FromUnixTimeSeconds(challenge.GetServerTimeInSeconds()).UtcDateTime;
        TimeSpan skew = serverNow - DateTime.UtcNow;
        if (!_hasClockSkew || skew > _clockSkew)
        {
            _clockSkew = skew;
            _hasClockSkew = true;
        }
    }

    /// <summary>
    /// The global response to a failed request: a warning naming the request and the message the
    /// player would be shown. Callers that handle the failure entirely themselves suppress it.
    /// </summary>
    private static void LogFailure(string requestName, NetworkErrorInformation error, bool suppress)
    {
        string message = $"{requestName} failed: {error.responseCode} {error.response} ({error.GetResponseLocalizationKey("Message_Network_ServerError")})";
        if (suppress)
        {
            Log.Verbose(LogGroups.Network, message);
        }
        else
        {
            Log.Warning(LogGroups.Network, message);
        }
    }

    private static string Escape(string value)
    {
        return string.IsNullOrEmpty(value) ? string.Empty : Uri.EscapeDataString(value);
    }

    /// <summary>
    /// Builds "?a=1&amp;b=2" (empty when nothing was added), values escaped, bools lowercase.
    /// </summary>
    private sealed class QueryBuilder
    {
        private readonly StringBuilder _text = new StringBuilder();

        public void Add(string name, string value)
        {
            _text.Append(_text.Length == 0 ? '?' : '&');
            _text.Append(name).Append('=').Append(Escape(value));
        }

        public void Add(string name, int value)
        {
            Add(name, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public void Add(string name, bool value)
        {
            Add(name, value ? "true" : "false");
        }

        public override string ToString()
        {
            return _text.ToString();
        }
    }

    #endregion
}
