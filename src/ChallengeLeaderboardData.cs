/*
 * Carries one page of a challenge leaderboard in the form Unity's JsonUtility reads and writes:
 * the entries on the page, paging counts and the player's own position. Each LeaderEntry shows
 * either its stored friendly name or, in streamer mode, a name derived from the player id. It
 * derives a display color from that same id.
 */
using System;
using UnityEngine;

/// <summary>
/// Represents information about the leaderboard for a given challenge.
/// </summary>
[Serializable]
public sealed class ChallengeLeaderboardData
{
    /// <summary>
    /// Represents information about a single entry in the leaderboard (i.e., a run).
    /// </summary>
    [Serializable]
    public sealed class LeaderEntry : IStreamSafeDataGetter
    {
        [SerializeField]
        private string playerId;
        [SerializeField]
        private string friendlyName;
        [SerializeField]
        private string runId;
        [SerializeField]
        private bool victory;
        [SerializeField]
        private int rank;
        [SerializeField]
        private int score;
        [SerializeField]
        private double runTime;

        public string GetPlayerId() { return playerId; }
        public string GetRunId() { return runId; }
        public bool GetVictory() { return victory; }
        public int GetRank() { return rank; }
        public int GetScore() { return score; }
        /// <summary>
        /// Stored as seconds; 90.5 becomes a TimeSpan of one minute and 30.5 seconds.
        /// </summary>
        public TimeSpan GetRunTime() { return TimeSpan.FromSeconds(runTime); }
        /// <summary>
        /// As an auto-property without a serialized backing field, this is not part of the JSON and
        /// is only set by code.
        /// </summary>
        public SaveManager SaveManager { get; set; }
        
        /// <summary>
        /// In streamer mode the stored friendly name is ignored, so names set through SetPlayerName
        /// don't show.
        /// </summary>
        public string GetPlayerName(bool isStreamerMode)
        {
            if (isStreamerMode)
            {
                return StreamSafeIdUtility.GetStreamSafeName(playerId);
            }
            else
            {
                return friendlyName;
            }
        }

        public void SetPlayerName(string name)
        {
            friendlyName = name;
        }
        
        public Color GetPlayerColor()
        {
            // Derived from the player id rather than the name, so the color is the same in both
            // modes.
            return StreamSafeIdUtility.GetColor(playerId);
        }
    }

    /// <summary>
    /// Represents the player's own position on the leaderboard.
    /// </summary>
    [Serializable]
    public sealed class TargetPlayerInfo
    {
        public int offset;
        public int rank;
        public int score;
    }

    [SerializeField]
    private string challengeId;
    [SerializeField]
    private LeaderEntry[] leaderboard;
    [SerializeField]
    private int pageCount;
    [SerializeField]
    private int currentPage;
    [SerializeField]
    private TargetPlayerInfo targetPlayer;

    /// <summary>
    /// The JSON covers the public and SerializeField fields, including the nested entries and
    /// target player info.
    /// </summary>
    public override string ToString()
    {
        return JsonUtility.ToJson(this);
    }

    public string GetID() { return challengeId; }

    public LeaderEntry[] GetLeaderboardEntries() { return leaderboard; }

    public int GetTotalPageCount() { return pageCount; }

    public int GetCurrentPage() { return currentPage; }

    public TargetPlayerInfo GetTargetPlayerInfo() { return targetPlayer; }
    
}
