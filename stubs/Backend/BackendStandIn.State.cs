// Stand-in for the game's backend server (see BackendStandIn.cs): what the server was sent and holds, readable by the
// start and the tests; the seeding of daily, featured and battle challenges and patch notes; the EnvironmentConfig.json
// that points the game at the running server; and the multipart/form-data reading of feedback and error reports.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static partial class BackendStandIn
{
    // ---- what it received ----

    public static IReadOnlyList<ReceivedRequest> Requests
    {
        get { lock (Sync) { return _requests.ToList(); } }
    }

    public static IReadOnlyList<AnalyticsEvent> AnalyticsEvents
    {
        get { lock (Sync) { return _analyticsEvents.ToList(); } }
    }

    public static IReadOnlyList<Report> ErrorReports
    {
        get { lock (Sync) { return _errorReports.ToList(); } }
    }

    public static IReadOnlyList<Report> Feedback
    {
        get { lock (Sync) { return _feedback.ToList(); } }
    }

    public static IReadOnlyList<StoredRun> Runs
    {
        get { lock (Sync) { return _runs.ToList(); } }
    }

    public static IReadOnlyList<Session> Sessions
    {
        get { lock (Sync) { return _sessions.Values.ToList(); } }
    }

    /// <summary>Share code to the JSON of its challenge.</summary>
    public static IReadOnlyDictionary<string, string> ShareCodes
    {
        get
        {
            lock (Sync)
            {
                return _shareCodes.ToDictionary(p => p.Key, p => _challenges[p.Value].ToString(Formatting.None), StringComparer.OrdinalIgnoreCase);
            }
        }
    }

    /// <summary>Challenge id to challenge JSON: seeded ones, share-code challenges and battles made by matchmaking.</summary>
    public static IReadOnlyDictionary<string, string> Challenges
    {
        get { lock (Sync) { return _challenges.ToDictionary(p => p.Key, p => p.Value.ToString(Formatting.None)); } }
    }

    /// <summary>Players who reported their run history copied (etl/{userId}/complete).</summary>
    public static IReadOnlyList<string> SyncCompletedUsers
    {
        get { lock (Sync) { return _syncCompletedUsers.ToList(); } }
    }

    // ---- seeding ----

    /// <summary>
    /// Adds a challenge (ChallengeData JSON; at least "startingConditions") and returns its id. Missing id, start
    /// and end time and pub/sub channel are filled in; a featured challenge gets a share code if it has none. A battle
    /// is kept as the template of the battles matchmaking makes (their ids are made then), and its own id is returned.
    /// </summary>
    public static string SeedChallenge(SeedKind kind, string challengeJson)
    {
        JObject challenge = JObject.Parse(challengeJson);
        lock (Sync)
        {
            if (kind == SeedKind.Battle)
            {
                _battleTemplates.Add(challenge);
                return Str(challenge, "id");
            }

            string id = Str(challenge, "id");
            if (string.IsNullOrEmpty(id))
            {
                id = Guid.NewGuid().ToString();
                challenge["id"] = id;
            }
            DateTime now = DateTime.UtcNow;
            if (string.IsNullOrEmpty(Str(challenge, "startTime")))
            {
                challenge["startTime"] = Iso(kind == SeedKind.Daily ? now.Date : now);
            }
            if (kind == SeedKind.Daily && string.IsNullOrEmpty(Str(challenge, "endTime")))
            {
                challenge["endTime"] = Iso(now.Date.AddDays(1));
            }
            if (string.IsNullOrEmpty(Str(challenge, "pubnubChannel")))
            {
                challenge["pubnubChannel"] = (kind == SeedKind.Daily ? "daily-" : "challenge-") + id;
                challenge["pubnubPresenceTimeout"] = PresenceTimeoutSeconds;
                challenge["pubnubPresenceInterval"] = PresenceIntervalSeconds;
            }
            _challenges[id] = challenge;

            if (kind == SeedKind.Daily)
            {
                _dailies.Remove(id);
                _dailies.Add(id);
            }
            else
            {
                var initiator = challenge["initiatorData"] as JObject ?? new JObject();
                string code = Str(initiator, "shareCode");
                if (string.IsNullOrEmpty(code))
                {
                    code = NewShareCode();
                    initiator["shareCode"] = code;
                }
                challenge["initiatorData"] = initiator;
                _shareCodes[code] = id;
                if (!_featured.Contains(id))
                {
                    _featured.Add(id);
                }
                _featuredChangedUtc = now;
            }
            return id;
        }
    }

    public static void SeedPatchNotes(string text)
    {
        lock (Sync)
        {
            _patchNotes = text;
        }
    }

    // ---- EnvironmentConfig.json ----

    /// <summary>
    /// Writes EnvironmentConfig.json into the folder (the game's streaming-assets folder) pointing the game's API
    /// root, API version, environment key and analytics endpoint and key at this running server. Returns the path.
    /// </summary>
    public static string WriteEnvironmentConfig(string streamingAssetsFolder, string pubSubPublishKey = null, string pubSubSubscribeKey = null)
    {
        if (!IsRunning)
        {
            throw new InvalidOperationException("Start the backend stand-in before writing its EnvironmentConfig.json");
        }
        var config = new JObject
        {
            ["apiRoot"] = ApiRoot,
            ["apiVersion"] = ApiVersion,
            ["environmentAuthenticationKey"] = EnvironmentAuthenticationKey,
            ["postHogEndpoint"] = AnalyticsEndpoint,
            ["postHogApiKey"] = AnalyticsApiKey,
            ["environment"] = "Development",
            ["pubSubPublishKey"] = pubSubPublishKey ?? "",
            ["pubSubSubscribeKey"] = pubSubSubscribeKey ?? "",
        };
        Directory.CreateDirectory(streamingAssetsFolder);
        string path = Path.Combine(streamingAssetsFolder, "EnvironmentConfig.json");
        File.WriteAllText(path, config.ToString(Formatting.Indented));
        return path;
    }

    // ---- multipart/form-data ----

    private static List<ReceivedFile> ParseMultipart(string contentType, byte[] body)
    {
        var parts = new List<ReceivedFile>();
        string boundary = null;
        foreach (string piece in contentType.Split(';'))
        {
            string p = piece.Trim();
            if (p.StartsWith("boundary=", StringComparison.OrdinalIgnoreCase))
            {
                boundary = p.Substring("boundary=".Length).Trim('"');
            }
        }
        if (string.IsNullOrEmpty(boundary))
        {
            return parts;
        }

        byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
        byte[] headerEnd = { 13, 10, 13, 10 };
        int position = IndexOf(body, delimiter, 0);
        while (position >= 0)
        {
            int start = position + delimiter.Length;
            // "--" right after a delimiter closes the body.
            if (start + 1 < body.Length && body[start] == '-' && body[start + 1] == '-')
            {
                break;
            }
            start += 2; // CRLF after the delimiter
            int next = IndexOf(body, delimiter, start);
            if (next < 0)
            {
                break;
            }
            int headersEnd = IndexOf(body, headerEnd, start);
            if (headersEnd < 0 || headersEnd > next)
            {
                break;
            }
            string headers = Encoding.UTF8.GetString(body, start, headersEnd - start);
            int dataStart = headersEnd + headerEnd.Length;
            int dataEnd = next - 2; // CRLF before the next delimiter
            var part = new ReceivedFile { Bytes = new byte[Math.Max(0, dataEnd - dataStart)] };
            Array.Copy(body, dataStart, part.Bytes, 0, part.Bytes.Length);
            foreach (string line in headers.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (line.StartsWith("Content-Disposition:", StringComparison.OrdinalIgnoreCase))
                {
                    part.FieldName = HeaderParameter(line, "name");
                    part.FileName = HeaderParameter(line, "filename");
                }
                else if (line.StartsWith("Content-Type:", StringComparison.OrdinalIgnoreCase))
                {
                    part.ContentType = line.Substring("Content-Type:".Length).Trim();
                }
            }
            parts.Add(part);
            position = next;
        }
        return parts;
    }

    private static string HeaderParameter(string line, string name)
    {
        foreach (string piece in line.Split(';'))
        {
            string p = piece.Trim();
            if (p.StartsWith(name + "=", StringComparison.OrdinalIgnoreCase))
            {
                return p.Substring(name.Length + 1).Trim('"');
            }
        }
        return null;
    }

    private static int IndexOf(byte[] data, byte[] pattern, int from)
    {
        for (int i = Math.Max(0, from); i <= data.Length - pattern.Length; i++)
        {
            int j = 0;
            while (j < pattern.Length && data[i + j] == pattern[j])
            {
                j++;
            }
            if (j == pattern.Length)
            {
                return i;
            }
        }
        return -1;
    }
}
