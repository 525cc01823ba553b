// Stand-in for the game's backend server: the web API that HadesNetworkCaller calls (under {BaseUrl}api/v1/) and the
// PostHog analytics capture endpoint that AnalyticsProviderPostHog posts events to ({BaseUrl}capture/). A plain HTTP
// server (System.Net.HttpListener) bound to the loopback address on a free port chosen at Start, run in this process.
// It logs players in for a platform identity (a session ticket, when one is sent, must pass SessionTicketValidator),
// checks the environment key and bearer token on every API call, and keeps everything it is sent in memory so a later
// read returns it: runs, share codes and the challenges made from them, battle lobbies, feedback, error reports and
// analytics events. Daily, featured and battle challenges and patch notes exist only when seeded (SeedChallenge,
// SeedPatchNotes). What it received is exposed for the start's log and the tests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static partial class BackendStandIn
{
    public const string ApiVersion = "v1";

    private const string EnvironmentKeyHeader = "LansaLix-Environment-Authentication-Key";
    private const string BuildNumberHeader = "LansaLix-Build-Number";
    private const int PresenceTimeoutSeconds = 120;
    private const int PresenceIntervalSeconds = 30;
    private const string ShareCodeCharacters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

    public enum SeedKind
    {
        /// <summary>A daily challenge; the last one seeded is today's, the one before it yesterday's.</summary>
        Daily,
        /// <summary>A featured custom challenge (give it a "category"); it also gets a share code.</summary>
        Featured,
        /// <summary>A Hell Rush battle that matchmaking builds lobbies from.</summary>
        Battle,
    }

    public sealed class ReceivedRequest
    {
        public string Method;
        public string Path;
        public string Query;
        public string Body;
        public string BuildNumber;
        public string PlatformUserId;
        public int Status;
    }

    public sealed class AnalyticsEvent
    {
        public string Name;
        public string DistinctId;
        public string Json;
    }

    public sealed class ReceivedFile
    {
        public string FieldName;
        public string FileName;
        public string ContentType;
        public byte[] Bytes;
    }

    /// <summary>A feedback or error report: the JSON of the "content" section and the attached files.</summary>
    public sealed class Report
    {
        public string ContentJson;
        public string PlatformUserId;
        public List<ReceivedFile> Files = new List<ReceivedFile>();
    }

    public sealed class StoredRun
    {
        public string Id;
        public string OwnerId;
        public string Platform;
        public bool IsPublic;
        public bool CrossNetworkPlay;
        public DateTime SavedUtc;
        public int Views;
        public string Json => Data.ToString(Formatting.None);
        internal JObject Data;
    }

    public sealed class Session
    {
        public string Token;
        public string Platform;
        public string PlatformUserId;
        public string SessionTicket;
        public DateTime ExpiresUtc;
    }

    private sealed class Lobby
    {
        public string Key;
        public string ChallengeId;
        public DateTime StartUtc;
        public readonly List<string> Players = new List<string>();
    }

    private struct Reply
    {
        public int Status;
        public string Json;
    }

    private static readonly object Sync = new object();
    private static HttpListener _listener;
    private static Thread _thread;
    private static readonly System.Random Rng = new System.Random();

    private static readonly List<ReceivedRequest> _requests = new List<ReceivedRequest>();
    private static readonly List<AnalyticsEvent> _analyticsEvents = new List<AnalyticsEvent>();
    private static readonly List<Report> _errorReports = new List<Report>();
    private static readonly List<Report> _feedback = new List<Report>();
    private static readonly Dictionary<string, Session> _sessions = new Dictionary<string, Session>();
    private static readonly List<StoredRun> _runs = new List<StoredRun>();
    private static readonly Dictionary<string, JObject> _challenges = new Dictionary<string, JObject>();
    private static readonly Dictionary<string, string> _shareCodes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    private static readonly List<string> _dailies = new List<string>();
    private static readonly List<string> _featured = new List<string>();
    private static readonly List<JObject> _battleTemplates = new List<JObject>();
    private static readonly List<Lobby> _lobbies = new List<Lobby>();
    private static readonly List<string> _syncCompletedUsers = new List<string>();
    private static int _nextBattleTemplate;
    private static string _patchNotes;
    private static DateTime _featuredChangedUtc;

    /// <summary>"http://127.0.0.1:PORT/" while running, else null.</summary>
    public static string BaseUrl { get; private set; }

    /// <summary>EnvironmentConfig.apiRoot; the client appends "/" + ApiVersion + "/" + route.</summary>
    public static string ApiRoot => BaseUrl == null ? null : BaseUrl + "api";

    /// <summary>EnvironmentConfig.postHogEndpoint.</summary>
    public static string AnalyticsEndpoint => BaseUrl == null ? null : BaseUrl + "capture/";

    /// <summary>The key every API call must carry in its environment header; made fresh at Start.</summary>
    public static string EnvironmentAuthenticationKey { get; private set; }

    /// <summary>The key analytics events must carry (their api_key); made fresh at Start.</summary>
    public static string AnalyticsApiKey { get; private set; }

    /// <summary>How long a login token stays valid. A call with an older token gets "Token expired".</summary>
    public static TimeSpan TokenLifetime { get; set; } = TimeSpan.FromHours(1);

    /// <summary>When true a login without a session ticket is refused.</summary>
    public static bool RequireSessionTicket { get; set; }

    /// <summary>Decides whether a session ticket sent at login is genuine; by default any non-blank ticket is.</summary>
    public static Func<string, bool> SessionTicketValidator { get; set; } = ticket => !string.IsNullOrWhiteSpace(ticket);

    public static bool IsRunning => _listener != null;

    /// <summary>
    /// Starts a fresh server (nothing held) on a free loopback port and returns its base URL.
    /// </summary>
    public static string Start()
    {
        Stop();
        lock (Sync)
        {
            _requests.Clear();
            _analyticsEvents.Clear();
            _errorReports.Clear();
            _feedback.Clear();
            _sessions.Clear();
            _runs.Clear();
            _challenges.Clear();
            _shareCodes.Clear();
            _dailies.Clear();
            _featured.Clear();
            _battleTemplates.Clear();
            _lobbies.Clear();
            _syncCompletedUsers.Clear();
            _nextBattleTemplate = 0;
            _patchNotes = null;
            _featuredChangedUtc = default(DateTime);
            EnvironmentAuthenticationKey = "env-" + Guid.NewGuid().ToString("N");
            AnalyticsApiKey = "phc-" + Guid.NewGuid().ToString("N");
        }

        string host = IPAddress.Loopback.ToString();
        for (int attempt = 0; ; attempt++)
        {
            int port = FindFreePort();
            var listener = new HttpListener();
            string baseUrl = "http://" + host + ":" + port + "/";
            listener.Prefixes.Add(baseUrl);
            try
            {
                listener.Start();
            }
            catch (HttpListenerException)
            {
                listener.Close();
                if (attempt >= 10)
                {
                    throw;
                }
                continue;
            }
            _listener = listener;
            BaseUrl = baseUrl;
            break;
        }

        HttpListener running = _listener;
        _thread = new Thread(() => Listen(running)) { IsBackground = true, Name = "BackendStandIn" };
        _thread.Start();
        return BaseUrl;
    }

    public static void Stop()
    {
        HttpListener listener = _listener;
        _listener = null;
        BaseUrl = null;
        if (listener != null)
        {
            try
            {
                listener.Stop();
                listener.Close();
            }
            catch (ObjectDisposedException)
            {
            }
        }
        _thread = null;
    }

    private static int FindFreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    private static void Listen(HttpListener listener)
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = listener.GetContext();
            }
            catch (HttpListenerException)
            {
                return;
            }
            catch (ObjectDisposedException)
            {
                return;
            }
            catch (InvalidOperationException)
            {
                return;
            }
            ThreadPool.QueueUserWorkItem(_ => Serve(context));
        }
    }

    private static void Serve(HttpListenerContext context)
    {
        HttpListenerRequest request = context.Request;
        byte[] body;
        using (var buffer = new MemoryStream())
        {
            request.InputStream.CopyTo(buffer);
            body = buffer.ToArray();
        }

        var record = new ReceivedRequest
        {
            Method = request.HttpMethod,
            Path = request.Url.AbsolutePath,
            Query = request.Url.Query,
            Body = IsMultipart(request.ContentType) ? "(multipart, " + body.Length + " bytes)" : Encoding.UTF8.GetString(body),
            BuildNumber = request.Headers[BuildNumberHeader],
        };

        Reply reply;
        try
        {
            lock (Sync)
            {
                reply = Route(request, body, record);
            }
        }
        catch (Exception e)
        {
            reply = Error(500, "Internal error: " + e.Message);
        }

        record.Status = reply.Status;
        lock (Sync)
        {
            _requests.Add(record);
        }

        try
        {
            byte[] bytes = Encoding.UTF8.GetBytes(reply.Json ?? "{}");
            context.Response.StatusCode = reply.Status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.OutputStream.Close();
        }
        catch (Exception)
        {
            // The client went away; nothing to answer.
        }
    }

    private static Reply Route(HttpListenerRequest request, byte[] body, ReceivedRequest record)
    {
        string path = request.Url.AbsolutePath;
        if (path.StartsWith("/capture", StringComparison.OrdinalIgnoreCase))
        {
            return request.HttpMethod == "POST" ? CaptureAnalytics(body) : Error(405, "Method not allowed");
        }

        string apiPrefix = "/api/" + ApiVersion + "/";
        if (!path.StartsWith(apiPrefix, StringComparison.OrdinalIgnoreCase))
        {
            return Error(404, "Not found");
        }

        if (!string.IsNullOrEmpty(EnvironmentAuthenticationKey) && request.Headers[EnvironmentKeyHeader] != EnvironmentAuthenticationKey)
        {
            return Error(403, "Invalid environment authentication key");
        }

        string[] segments = path.Substring(apiPrefix.Length).Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
        string route = segments[0].ToLowerInvariant();
        string method = request.HttpMethod;
        var query = request.QueryString;

        if (route == "auth")
        {
            return method == "POST" ? Login(body) : Error(405, "Method not allowed");
        }

        Reply denied;
        Session session = Authenticate(request, out denied);
        if (session == null)
        {
            return denied;
        }
        record.PlatformUserId = session.PlatformUserId;

        switch (route)
        {
            case "start":
                return StartUp();
            case "save":
                return method == "POST" ? SaveRun(session, body, query["mode"], query["crossNetworkPlay"]) : Error(405, "Method not allowed");
            case "gameruns":
                if (segments.Length == 3)
                {
                    return GetRunOfPlayer(session, segments[1], segments[2]);
                }
                if (segments.Length == 2)
                {
                    return GetRunById(session, segments[1], IsTrue(query["markViewed"]));
                }
                return ListRuns(session, query["userId"], ToInt(query["page"], 1), ToInt(query["count"], 10), query["sort"], query["direction"]);
            case "etl":
                if (segments.Length == 3 && segments[2] == "complete" && method == "POST")
                {
                    return CompleteSync(session, segments[1]);
                }
                return segments.Length == 2 ? RunIdsToSync(session, segments[1]) : Error(404, "Not found");
            case "share":
                return segments.Length == 2 ? GetShare(segments[1]) : Error(404, "Not found");
            case "shares":
                return method == "POST" ? SaveShare(body) : Error(405, "Method not allowed");
            case "challenge":
                if (segments.Length == 2 && segments[1] == "current")
                {
                    return CurrentDaily(IsTrue(query["yesterday"]));
                }
                if (segments.Length == 3 && segments[1] == "current" && segments[2] == "channel")
                {
                    return CurrentDailyChannel(session, IsTrue(query["excludeCrossPlay"]));
                }
                return segments.Length == 2 ? GetChallenge(segments[1]) : Error(404, "Not found");
            case "challenges":
                return Featured(IsTrue(query["includeCharacterCampaign"]));
            case "results":
                return segments.Length == 3 ? Results(segments[2]) : Error(404, "Not found");
            case "leaderboard":
                return segments.Length == 3
                    ? Leaderboard(session, segments[2], body, ToInt(query["page"], 1), ToInt(query["count"], 10), query["player"], IsTrue(query["excludeCrossPlay"]))
                    : Error(404, "Not found");
            case "battle":
                if (method != "POST")
                {
                    return Error(405, "Method not allowed");
                }
                return segments.Length == 2 ? JoinShareBattle(session, segments[1], body) : JoinMatchmaking(session, body);
            case "feedback":
                return method == "POST" ? ReceiveReport(_feedback, session, request.ContentType, body) : Error(405, "Method not allowed");
            case "errors":
                return method == "POST" ? ReceiveReport(_errorReports, session, request.ContentType, body) : Error(405, "Method not allowed");
            case "patchnotes":
                return _patchNotes == null
                    ? Error(404, "No patch notes")
                    : Ok(new JObject { ["text"] = _patchNotes, ["builds"] = new JArray() });
            case "stats":
                return method == "POST" ? Stats(body) : Error(405, "Method not allowed");
            case "playerswithruns":
                return method == "POST" ? PlayersWithRuns(body) : Error(405, "Method not allowed");
        }
        return Error(404, "Not found");
    }

    // ---- session ----

    private static Reply Login(byte[] body)
    {
        JObject data = ParseObject(body);
        if (data == null)
        {
            return Error(400, "Login data missing");
        }
        string platform = Str(data, "platform");
        string userId = Str(data, "platformUserId");
        string ticket = Str(data, "sessionTicket");
        if (string.IsNullOrEmpty(userId))
        {
            return Error(400, "Platform user id missing");
        }
        if (string.IsNullOrEmpty(ticket))
        {
            if (RequireSessionTicket)
            {
                return Error(401, "Session ticket missing");
            }
        }
        else if (SessionTicketValidator != null && !SessionTicketValidator(ticket))
        {
            return Error(401, "Session ticket rejected");
        }

        var session = new Session
        {
            Token = Guid.NewGuid().ToString("N"),
            Platform = platform,
            PlatformUserId = userId,
            SessionTicket = ticket,
            ExpiresUtc = DateTime.UtcNow + TokenLifetime,
        };
        _sessions[session.Token] = session;
        return Ok(new JObject { ["token"] = session.Token });
    }

    private static Session Authenticate(HttpListenerRequest request, out Reply denied)
    {
        string header = request.Headers["Authorization"];
        const string prefix = "Bearer ";
        if (string.IsNullOrEmpty(header) || !header.StartsWith(prefix, StringComparison.Ordinal))
        {
            denied = Error(401, "Missing authorization header");
            return null;
        }
        Session session;
        if (!_sessions.TryGetValue(header.Substring(prefix.Length).Trim(), out session))
        {
            denied = Error(401, "Invalid authorization header");
            return null;
        }
        if (session.ExpiresUtc <= DateTime.UtcNow)
        {
            denied = Error(401, "Token expired");
            return null;
        }
        denied = default(Reply);
        return session;
    }

    private static Reply StartUp()
    {
        JObject daily = _dailies.Count > 0 ? _challenges[_dailies[_dailies.Count - 1]] : null;
        return Ok(new JObject
        {
            ["dailyChallengeTimestamp"] = daily != null ? Str(daily, "startTime") : "",
            ["collectedChallengesTimestamp"] = _featuredChangedUtc != default(DateTime) ? Iso(_featuredChangedUtc) : "",
        });
    }

    // ---- runs ----

    private static Reply SaveRun(Session session, byte[] body, string mode, string crossNetworkPlay)
    {
        JObject data = ParseObject(body);
        string id = data != null ? Str(data, "id") : null;
        if (string.IsNullOrEmpty(id))
        {
            return Error(400, "Run id missing");
        }

        bool isPublic;
        switch (mode)
        {
            case "Normal":
            case "PUBLIC":
                isPublic = true;
                break;
            case "PRIVATE":
            case "UserPrivacySetting":
                // The stand-in's players keep the default privacy setting: runs stay private.
                isPublic = false;
                break;
            case "Default":
            case null:
                isPublic = data.Value<bool?>("isPublic") ?? false;
                break;
            default:
                return Error(400, "Unknown save mode " + mode);
        }

        StoredRun run = _runs.FirstOrDefault(r => r.Id == id);
        if (run != null && run.OwnerId != session.PlatformUserId)
        {
            return Error(403, "The run belongs to another player");
        }
        if (run == null)
        {
            run = new StoredRun { Id = id, OwnerId = session.PlatformUserId };
            _runs.Add(run);
        }
        data["isPublic"] = isPublic;
        run.Data = data;
        run.Platform = session.Platform;
        run.IsPublic = isPublic;
        run.CrossNetworkPlay = crossNetworkPlay == null || IsTrue(crossNetworkPlay);
        run.SavedUtc = DateTime.UtcNow;
        return Ok(data);
    }

    private static bool IsReadableBy(StoredRun run, Session session)
    {
        return run.OwnerId == session.PlatformUserId || run.IsPublic || IsChallengeRun(run);
    }

    /// <summary>Runs of a challenge, a share code or a battle show on leaderboards, so anyone may read them.</summary>
    private static bool IsChallengeRun(StoredRun run)
    {
        return !string.IsNullOrEmpty(Str(run.Data, "challengeId")) || !string.IsNullOrEmpty(RunShareCode(run))
            || (run.Data.SelectToken("startingConditions.isBattleMode")?.Value<bool>() ?? false);
    }

    private static string RunPlayerId(StoredRun run)
    {
        string id = Str(run.Data, "analyticsPlayerId");
        return string.IsNullOrEmpty(id) ? run.OwnerId : id;
    }

    private static string RunShareCode(StoredRun run)
    {
        return (string)run.Data.SelectToken("initiatorData.shareCode");
    }

    private static Reply GetRunOfPlayer(Session session, string userId, string runId)
    {
        StoredRun run = _runs.FirstOrDefault(r => r.Id == runId && (r.OwnerId == userId || RunPlayerId(r) == userId));
        if (run == null || !IsReadableBy(run, session))
        {
            return Error(404, "Run not found");
        }
        return Ok(run.Data);
    }

    private static Reply GetRunById(Session session, string runId, bool markViewed)
    {
        StoredRun run = _runs.FirstOrDefault(r => r.Id == runId);
        if (run == null || !IsReadableBy(run, session))
        {
            return Error(404, "Run not found");
        }
        if (markViewed)
        {
            run.Views++;
        }
        return Ok(run.Data);
    }

    private static Reply ListRuns(Session session, string userId, int page, int count, string sort, string direction)
    {
        if (string.IsNullOrEmpty(userId))
        {
            return Error(400, "userId missing");
        }
        if (count <= 0 || page <= 0)
        {
            return Error(400, "Bad page");
        }
        IEnumerable<StoredRun> runs = _runs.Where(r => r.OwnerId == userId || RunPlayerId(r) == userId);
        if (userId != session.PlatformUserId)
        {
            runs = runs.Where(r => r.IsPublic);
        }
        bool byScore = string.Equals(sort, "Score", StringComparison.OrdinalIgnoreCase);
        List<StoredRun> sorted = byScore
            ? runs.OrderBy(r => r.Data.Value<int?>("score") ?? 0).ToList()
            : runs.OrderBy(r => Str(r.Data, "saveDate") ?? "", StringComparer.Ordinal).ToList();
        if (!string.Equals(direction, "Asc", StringComparison.OrdinalIgnoreCase))
        {
            sorted.Reverse();
        }
        int pageCount = (sorted.Count + count - 1) / count;
        var texts = new JArray(sorted.Skip((page - 1) * count).Take(count).Select(r => r.Json));
        return Ok(new JObject { ["gameRuns"] = texts, ["pageCount"] = pageCount, ["currentPage"] = page });
    }

    private static Reply RunIdsToSync(Session session, string userId)
    {
        if (userId != session.PlatformUserId)
        {
            return Error(403, "Not this player's run history");
        }
        var ids = new JArray(_runs.Where(r => r.OwnerId == userId).Select(r => r.Id));
        return Ok(new JObject { ["gameRunIds"] = ids });
    }

    private static Reply CompleteSync(Session session, string userId)
    {
        if (userId != session.PlatformUserId)
        {
            return Error(403, "Not this player's run history");
        }
        if (!_syncCompletedUsers.Contains(userId))
        {
            _syncCompletedUsers.Add(userId);
        }
        return Ok(new JObject());
    }

    // ---- challenges ----

    private static Reply GetShare(string code)
    {
        string id;
        if (!_shareCodes.TryGetValue(code, out id))
        {
            return Error(404, "Share code not found");
        }
        return Ok(Present(_challenges[id]));
    }

    private static Reply SaveShare(byte[] body)
    {
        JObject data = ParseObject(body);
        JObject conditions = data?["startingConditions"] as JObject;
        if (conditions == null)
        {
            return Error(400, "Starting conditions missing");
        }
        string code = NewShareCode();
        string id = Guid.NewGuid().ToString();
        var challenge = new JObject
        {
            ["id"] = id,
            ["startTime"] = Iso(DateTime.UtcNow),
            ["pubnubChannel"] = "share-" + code,
            ["pubnubPresenceTimeout"] = PresenceTimeoutSeconds,
            ["pubnubPresenceInterval"] = PresenceIntervalSeconds,
            ["category"] = "",
            ["initiatorData"] = new JObject
            {
                ["shareCode"] = code,
                ["analyticsPlayerId"] = Str(data, "analyticsPlayerId") ?? "",
                ["analyticsPlayerFriendlyName"] = Str(data, "analyticsPlayerFriendlyName") ?? "",
            },
            ["startingConditions"] = conditions,
        };
        _challenges[id] = challenge;
        _shareCodes[code] = id;
        return Ok(Present(challenge));
    }

    private static Reply GetChallenge(string id)
    {
        JObject challenge;
        if (!_challenges.TryGetValue(id, out challenge))
        {
            return Error(404, "Challenge not found");
        }
        return Ok(Present(challenge));
    }

    private static Reply CurrentDaily(bool yesterday)
    {
        int index = _dailies.Count - (yesterday ? 2 : 1);
        if (index < 0)
        {
            return Error(404, yesterday ? "No daily challenge yesterday" : "No daily challenge");
        }
        return Ok(Present(_challenges[_dailies[index]]));
    }

    private static Reply CurrentDailyChannel(Session session, bool excludeCrossPlay)
    {
        if (_dailies.Count == 0)
        {
            return Error(404, "No daily challenge");
        }
        JObject daily = Present(_challenges[_dailies[_dailies.Count - 1]]);
        string channel = Str(daily, "pubnubChannel");
        // Players who keep to their own platform share a channel per platform.
        if (excludeCrossPlay)
        {
            channel += "-" + (session.Platform ?? "").ToLowerInvariant();
        }
        daily["pubnubChannel"] = channel;
        return Ok(daily);
    }

    private static Reply Featured(bool includeCharacterCampaign)
    {
        var list = new JArray();
        foreach (string id in _featured)
        {
            JObject challenge = _challenges[id];
            if (!includeCharacterCampaign && NeedsDlc(challenge))
            {
                continue;
            }
            list.Add(Present(challenge));
        }
        return Ok(new JObject { ["shareCodeRuns"] = list });
    }

    private static bool NeedsDlc(JObject challenge)
    {
        var dlcs = challenge.SelectToken("startingConditions.enabledDlcs") as JArray;
        return dlcs != null && dlcs.Any(d => d.Type == JTokenType.Integer && d.Value<int>() != 0);
    }

    private static Reply JoinMatchmaking(Session session, byte[] body)
    {
        JObject start = ParseObject(body) ?? new JObject();
        if (_battleTemplates.Count == 0)
        {
            return Error(404, "No battle is being matched");
        }
        int warmup = start.Value<int?>("battleWarmup") ?? 0;
        string key = "match:" + (start.Value<int?>("enabledDlc") ?? 0);
        Lobby lobby = OpenLobby(key);
        if (lobby == null)
        {
            JObject template = _battleTemplates[_nextBattleTemplate++ % _battleTemplates.Count];
            lobby = NewBattle(key, template, warmup);
        }
        lobby.Players.Add(session.PlatformUserId);
        return Ok(Present(_challenges[lobby.ChallengeId]));
    }

    private static Reply JoinShareBattle(Session session, string code, byte[] body)
    {
        string shareId;
        if (!_shareCodes.TryGetValue(code, out shareId))
        {
            return Error(404, "Challenge not found");
        }
        JObject start = ParseObject(body) ?? new JObject();
        int warmup = start.Value<int?>("battleWarmup") ?? 0;
        string key = "share:" + code.ToUpperInvariant();
        Lobby lobby = OpenLobby(key) ?? NewBattle(key, _challenges[shareId], warmup);
        lobby.Players.Add(session.PlatformUserId);
        return Ok(Present(_challenges[lobby.ChallengeId]));
    }

    /// <summary>The lobby of that key whose battle has not started yet, if any.</summary>
    private static Lobby OpenLobby(string key)
    {
        DateTime now = DateTime.UtcNow;
        return _lobbies.LastOrDefault(l => l.Key == key && l.StartUtc > now);
    }

    private static Lobby NewBattle(string key, JObject source, int warmupSeconds)
    {
        var challenge = (JObject)source.DeepClone();
        string id = Guid.NewGuid().ToString();
        DateTime startUtc = DateTime.UtcNow.AddSeconds(Math.Max(0, warmupSeconds));
        challenge["id"] = id;
        challenge["startTime"] = Iso(startUtc);
        challenge["pubnubChannel"] = "battle-" + id;
        challenge["pubnubPresenceTimeout"] = PresenceTimeoutSeconds;
        challenge["pubnubPresenceInterval"] = PresenceIntervalSeconds;
        var conditions = challenge["startingConditions"] as JObject ?? new JObject();
        conditions["isBattleMode"] = true;
        // Read back by DateTime.TryParse and compared with UTC now, so it is written as a UTC
        // time without a zone.
        conditions["battleModeStartTime"] = startUtc.ToString("yyyy-MM-dd'T'HH:mm:ss.fffffff", CultureInfo.InvariantCulture);
        conditions["battleWarmup"] = warmupSeconds;
        if ((conditions.Value<int?>("seed") ?? 0) == 0)
        {
            conditions["seed"] = Rng.Next(1, int.MaxValue);
        }
        challenge["startingConditions"] = conditions;
        _challenges[id] = challenge;
        var lobby = new Lobby { Key = key, ChallengeId = id, StartUtc = startUtc };
        _lobbies.Add(lobby);
        return lobby;
    }

    /// <summary>Runs played on a challenge id or share code.</summary>
    private static List<StoredRun> RunsOf(string challengeId)
    {
        var ids = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { challengeId };
        return _runs.Where(r => ids.Contains(Str(r.Data, "challengeId") ?? "") || ids.Contains(RunShareCode(r) ?? "")).ToList();
    }

    private static Reply Results(string challengeId)
    {
        var byBattle = new SortedDictionary<int, List<string>>();
        foreach (StoredRun run in RunsOf(challengeId))
        {
            // 99 stands for a run that won every battle.
            int index = (run.Data.Value<bool?>("victory") ?? false) ? 99 : (run.Data.Value<int?>("numBattlesWon") ?? 0);
            List<string> names;
            if (!byBattle.TryGetValue(index, out names))
            {
                byBattle[index] = names = new List<string>();
            }
            names.Add(Str(run.Data, "analyticsPlayerFriendlyName") ?? "");
        }
        string shareId;
        return Ok(new JObject
        {
            ["challengeId"] = challengeId,
            ["shareCode"] = _shareCodes.TryGetValue(challengeId, out shareId) ? challengeId : "",
            ["battleEndList"] = new JArray(byBattle.Select(p => new JObject { ["names"] = new JArray(p.Value), ["battleIndex"] = p.Key })),
            ["battleEndCount"] = new JArray(byBattle.Select(p => new JObject { ["count"] = p.Value.Count, ["battleIndex"] = p.Key })),
        });
    }

    private static Reply Leaderboard(Session session, string challengeId, byte[] body, int page, int count, string playerId, bool excludeCrossPlay)
    {
        if (count <= 0)
        {
            return Error(400, "Bad page size");
        }
        IEnumerable<StoredRun> runs = RunsOf(challengeId);
        JObject friendsData = ParseObject(body);
        if (friendsData != null && friendsData["friendIds"] is JArray friendIds)
        {
            var friends = new HashSet<string>(friendIds.Select(f => (string)f));
            runs = runs.Where(r => friends.Contains(RunPlayerId(r)));
        }
        // Runs of players who turned cross-network play off show only on their own platform.
        runs = runs.Where(r => r.Platform == session.Platform || (!excludeCrossPlay && r.CrossNetworkPlay));

        bool battle = runs.Any(r => r.Data.SelectToken("startingConditions.isBattleMode")?.Value<bool>() ?? false);
        List<StoredRun> ordered = battle
            ? runs.OrderBy(r => RankOrder(r.Data.Value<int?>("battleModeRank") ?? 0)).ThenBy(r => r.Data.Value<double?>("runTime") ?? 0).ToList()
            : runs.OrderByDescending(r => r.Data.Value<int?>("score") ?? 0).ThenBy(r => r.Data.Value<double?>("runTime") ?? 0).ToList();
        // A player's best run stands for them.
        var best = new List<StoredRun>();
        var seen = new HashSet<string>();
        foreach (StoredRun run in ordered)
        {
            if (seen.Add(RunPlayerId(run)))
            {
                best.Add(run);
            }
        }

        var target = new JObject { ["offset"] = 0, ["rank"] = -1, ["score"] = 0 };
        if (!string.IsNullOrEmpty(playerId))
        {
            int position = best.FindIndex(r => RunPlayerId(r) == playerId);
            page = position >= 0 ? position / count + 1 : 1;
            if (position >= 0)
            {
                target = new JObject { ["offset"] = page, ["rank"] = position + 1, ["score"] = best[position].Data.Value<int?>("score") ?? 0 };
            }
        }
        page = Math.Max(page, 1);

        var entries = new JArray();
        for (int i = (page - 1) * count; i < best.Count && i < page * count; i++)
        {
            JObject run = best[i].Data;
            entries.Add(new JObject
            {
                ["playerId"] = RunPlayerId(best[i]),
                ["friendlyName"] = Str(run, "analyticsPlayerFriendlyName") ?? "",
                ["runId"] = best[i].Id,
                ["victory"] = run.Value<bool?>("victory") ?? false,
                ["rank"] = i + 1,
                ["score"] = run.Value<int?>("score") ?? 0,
                ["runTime"] = run.Value<double?>("runTime") ?? 0,
            });
        }
        return Ok(new JObject
        {
            ["challengeId"] = challengeId,
            ["leaderboard"] = entries,
            ["pageCount"] = (best.Count + count - 1) / count,
            ["currentPage"] = page,
            ["targetPlayer"] = target,
        });
    }

    /// <summary>Battle ranks count from 1; an unranked run (0) goes last.</summary>
    private static int RankOrder(int rank)
    {
        return rank > 0 ? rank : int.MaxValue;
    }

    /// <summary>
    /// A challenge as sent to a client: with the server's time and the number of players on its
    /// leaderboard.
    /// </summary>
    private static JObject Present(JObject challenge)
    {
        var copy = (JObject)challenge.DeepClone();
        copy["serverTimeInSeconds"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        string key = (string)challenge.SelectToken("initiatorData.shareCode");
        List<StoredRun> runs = RunsOf(string.IsNullOrEmpty(key) ? Str(challenge, "id") : key);
        copy["leaderboardEntryCount"] = runs.Select(RunPlayerId).Distinct().Count();
        return copy;
    }

    private static string NewShareCode()
    {
        while (true)
        {
            var code = new StringBuilder();
            for (int i = 0; i < 6; i++)
            {
                code.Append(ShareCodeCharacters[Rng.Next(ShareCodeCharacters.Length)]);
            }
            if (!_shareCodes.ContainsKey(code.ToString()))
            {
                return code.ToString();
            }
        }
    }

    // ---- player stats ----

    private static IEnumerable<string> FriendIds(byte[] body)
    {
        JObject data = ParseObject(body);
        var ids = data?["friendIds"] as JArray;
        return ids == null ? Enumerable.Empty<string>() : ids.Select(i => (string)i).Where(i => !string.IsNullOrEmpty(i)).Distinct();
    }

    private static Reply PlayersWithRuns(byte[] body)
    {
        var withRuns = FriendIds(body).Where(id => _runs.Any(r => RunPlayerId(r) == id));
        return Ok(new JObject { ["friendIds"] = new JArray(withRuns) });
    }

    private static Reply Stats(byte[] body)
    {
        var list = new JArray();
        foreach (string id in FriendIds(body))
        {
            List<StoredRun> runs = _runs.Where(r => RunPlayerId(r) == id).OrderBy(r => r.SavedUtc).ToList();
            if (runs.Count == 0)
            {
                continue;
            }
            var classStats = new JArray();
            foreach (var group in runs.GroupBy(r => (string)r.Data.SelectToken("startingConditions.mainClassInfo.className") ?? ""))
            {
                classStats.Add(new JObject
                {
                    ["classId"] = group.Key,
                    ["maxAscensionLevel"] = group.Max(r => r.Data.SelectToken("startingConditions.ascensionLevel")?.Value<int>() ?? 0),
                    ["winCount"] = group.Count(r => r.Data.Value<bool?>("victory") ?? false),
                    ["maxScore"] = group.Max(r => r.Data.Value<int?>("score") ?? 0),
                });
            }
            list.Add(new JObject
            {
                ["playerId"] = id,
                ["classStats"] = classStats,
                // The latest run carries the player's best win streaks.
                ["winStreaksStats"] = runs[runs.Count - 1].Data["winStreaksStats"]?.DeepClone() ?? new JArray(),
            });
        }
        return Ok(new JObject { ["playerStats"] = list });
    }

    // ---- reports and analytics ----

    private static Reply ReceiveReport(List<Report> into, Session session, string contentType, byte[] body)
    {
        var report = new Report { PlatformUserId = session.PlatformUserId };
        if (IsMultipart(contentType))
        {
            foreach (ReceivedFile part in ParseMultipart(contentType, body))
            {
                if (part.FieldName == "content")
                {
                    report.ContentJson = Encoding.UTF8.GetString(part.Bytes);
                }
                else
                {
                    report.Files.Add(part);
                }
            }
        }
        else
        {
            report.ContentJson = Encoding.UTF8.GetString(body);
        }
        if (ParseObject(Encoding.UTF8.GetBytes(report.ContentJson ?? "")) == null)
        {
            return Error(400, "Report content missing");
        }
        into.Add(report);
        return Ok(new JObject());
    }

    private static Reply CaptureAnalytics(byte[] body)
    {
        JObject data = ParseObject(body);
        if (data == null)
        {
            return Error(400, "Event missing");
        }
        if (Str(data, "api_key") != AnalyticsApiKey)
        {
            return Error(401, "Invalid API key");
        }
        lock (Sync)
        {
            _analyticsEvents.Add(new AnalyticsEvent
            {
                Name = Str(data, "event"),
                DistinctId = (string)data.SelectToken("properties.distinct_id"),
                Json = data.ToString(Formatting.None),
            });
        }
        return Ok(new JObject { ["status"] = 1 });
    }

    // ---- helpers ----

    private static Reply Ok(JToken json)
    {
        return new Reply { Status = 200, Json = json.ToString(Formatting.None) };
    }

    /// <summary>The error body the client reads into ApiErrorData.</summary>
    private static Reply Error(int status, string message)
    {
        return new Reply { Status = status, Json = new JObject { ["message"] = message }.ToString(Formatting.None) };
    }

    private static JObject ParseObject(byte[] body)
    {
        if (body == null || body.Length == 0)
        {
            return null;
        }
        try
        {
            return JToken.Parse(Encoding.UTF8.GetString(body)) as JObject;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private static string Str(JObject data, string name)
    {
        JToken token = data?[name];
        return token == null || token.Type == JTokenType.Null ? null : token.ToString();
    }

    private static bool IsTrue(string value)
    {
        return string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
    }

    private static int ToInt(string value, int fallback)
    {
        int result;
        return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : fallback;
    }

    private static string Iso(DateTime utc)
    {
        return utc.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
    }

    private static bool IsMultipart(string contentType)
    {
        return contentType != null && contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase);
    }
}
