/*
 * Holds a challenge run's identifying and scheduling data in the form Unity's JsonUtility reads
 * and writes, matching fields by name. Start and end times are stored as strings and parsed lazily
 * into cached DateTime values. The setters forward to the nested StartingConditions and
 * InitiatorData objects instead of storing anything here.
 */
using System;
using UnityEngine;

/// <summary>
/// Represents top-level data about a challenge run, including identifying information and some information about
/// the battles the challenge contains.
/// </summary>
[Serializable]
public sealed class ChallengeData
{
    [Serializable]
    public enum Category
    {
        Featured,
        Popular,
        HighestScoring,
        MostDifficult,
        New
    }

    #region Data

    [SerializeField]
    private long serverTimeInSeconds;
    [SerializeField]
    private string id;
    [SerializeField]
    private string startTime;
    [SerializeField]
    private string endTime;
    [SerializeField]
    private string pubnubChannel;
    [SerializeField]
    private int pubnubPresenceTimeout;
    [SerializeField]
    private int pubnubPresenceInterval;
    [SerializeField]
    private int targetPlayerRank;
    [SerializeField]
    private int leaderboardEntryCount;
    [SerializeField]
    private string category;
    [SerializeField]
    private int categoryIndex;
    [SerializeField]
    private InitiatorData initiatorData;
    [SerializeField]
    private StartingConditions startingConditions;

    #endregion

    #region Operators

    public override string ToString()
    {
        // The cached DateTime fields are private and lack SerializeField, so this JSON leaves them
        // out.
        return JsonUtility.ToJson(this);
    }

    private DateTime startDateTime;
    private DateTime endDateTime;

    #endregion

    #region Getters

    public long GetServerTimeInSeconds() { return serverTimeInSeconds; }

    public string GetID() { return id; }

    public string GetPubSubChannel() { return pubnubChannel; }

    public int GetPubSubPresenceTimeout() { return pubnubPresenceTimeout; }

    public int GetPubSubPresenceInterval() { return pubnubPresenceInterval; }

    public int GetTargetPlayerRank() { return targetPlayerRank; }

    public int GetLeaderboardEntryCount() { return leaderboardEntryCount; }

    public string GetCategory() { return category; }

    public int GetCategoryIndex() { return categoryIndex; }
    
    public InitiatorData GetInitiatorData() { return initiatorData; }

    public StartingConditions GetStartingConditions() { return startingConditions; }

    #endregion

    #region Constructor

    public ChallengeData()
    {
    }

    /// <summary>
    /// Every field other than the starting conditions stays at its default.
    /// </summary>
    public ChallengeData(StartingConditions startingConditions)
    {
        this.startingConditions = startingConditions;
    }

    #endregion

    #region Public
    /// <summary>
    /// The parsed value is cached; if the string is missing or fails to parse, the field stays at
    /// its default, so parsing is retried on every call. DateTime.TryParse uses the current
    /// culture's formats.
    /// </summary>
    public DateTime GetStartTime()
    {
        if(startDateTime == default)
        {
            DateTime.TryParse(this.startTime, out startDateTime);
        }
        return startDateTime;
    }

    /// <summary>
    /// Same lazy parse, cache and retry rule as GetStartTime, applied to the end time.
    /// </summary>
    public DateTime GetEndTime()
    {
        if(endDateTime == default)
        {
            DateTime.TryParse(this.endTime, out endDateTime);
        }
        return endDateTime;
    }

    public string GetSharecodeOrID()
    {
        // The initiator's share code wins when set; the challenge id is used only when it is null,
        // so an empty share code is still returned.
        return initiatorData.ShareCode ?? id;
    }
    #endregion
    #region Challenge Setters

    public void SetBattleModeStartTime(DateTime startTime)
    {
        this.startingConditions.SetBattleModeStartTime(startTime);
    }

    public void SetBattleWarmup(int warmupDuration)
    {
        this.startingConditions.SetBattleWarmup(warmupDuration);
    }

    public void SetAnalyticsFriendlyName(string name)
    {
        initiatorData.SetAnalyticsFriendlyName(name);
    }

    #endregion
}
