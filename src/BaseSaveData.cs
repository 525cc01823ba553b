/*
 * Base ScriptableObject for the save, feedback, error and run-summary records derived from it: it
 * keeps build and save versions, run type, score, analytics identity, a per-instance id, challenge
 * and pub/sub settings, the run's initiator and starting conditions, and the list of finished
 * battles. Most members are thin accessors. Class, subclass, seed, ascension and challenge-id
 * calls are forwarded to the startingConditions object. Subclasses write the protected fields
 * directly, for example when copying from another save, and read them back through these methods.
 */
using LansaLix;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public abstract class BaseSaveData : ScriptableObject, IDataID
{
  [SerializeField, HideInInspector]
  protected BuildVersion buildVersion;
  /// <summary>
  /// FormerlySerializedAs lets data written under the field name "version" still load into
  /// saveVersion.
  /// </summary>
  [SerializeField, HideInInspector, FormerlySerializedAs("version")]
  protected int saveVersion;

  /// <summary>
  /// The run type is stored as the enum's name string, and GetRunTypeEnum parses it back.
  /// </summary>
  [SerializeField, HideInInspector, ReadOnly]
  protected string runType = RunType.Class.ToString();

  [SerializeField, HideInInspector, ReadOnly]
  protected int score;


  // Analytics
  [SerializeField, HideInInspector]
  protected string analyticsPlayerId = string.Empty;
  [SerializeField, HideInInspector]
  protected string analyticsPlayerFriendlyName = string.Empty;

  /// <summary>
  /// Each new instance starts with a fresh GUID string; deserialization or a subclass assignment,
  /// as in FeedbackData and RunAggregateData, replaces it.
  /// </summary>
  [SerializeField, HideInInspector]
  [ReadOnly]
  protected string id = Guid.NewGuid().ToString();

  [SerializeField, HideInInspector, ReadOnly]
  protected string challengeId;
  [SerializeField, HideInInspector, ReadOnly]
  protected string pubsubChannel;
  [SerializeField, HideInInspector, ReadOnly]
  protected int pubsubPresenceTimeout;
  [SerializeField, HideInInspector, ReadOnly]
  protected int pubsubPresenceInterval;


  [SerializeField, HideInInspector]
  protected InitiatorData initiatorData;

  [SerializeField, HideInInspector]
  protected StartingConditions startingConditions;

  [SerializeField, HideInInspector]
  protected List<CompletedBattleRecord> completedBattles = new List<CompletedBattleRecord>();

  // Analytics
  public void SetPlayerIdentity(string analyticsUserId, string analyticsUserFriendlyName)
  {
    // A new BuildVersion is created here and its number is copied into the starting conditions, so
    // both report the same build.
    buildVersion = new BuildVersion(false);
    this.analyticsPlayerId = analyticsUserId;
    this.analyticsPlayerFriendlyName = analyticsUserFriendlyName;

    startingConditions.SetVersion(buildVersion.number);
  }

  public void SetPlayerFriendlyName(string analyticsUserFriendlyName)
  {
    this.analyticsPlayerFriendlyName = analyticsUserFriendlyName;
  }

  public BuildVersion GetBuildVersion()
  {
    return buildVersion;
  }

  public string GetAnalyticsPlayerId()
  {
    return analyticsPlayerId;
  }

  public string GetAnalyticsPlayerFriendlyName()
  {
    return this.analyticsPlayerFriendlyName;
  }

  public string GetID()
  {
    return id;
  }

  /// <summary>
  /// InitiatorData is a struct, so the caller receives a copy; changing that copy does not change
  /// this record, so use SetInitiatorData instead.
  /// </summary>
  public InitiatorData GetInitiatorData()
  {
    return initiatorData;
  }

  public StartingConditions GetStartingConditions()
  {
    return startingConditions;
  }

  public List<string> GetCovenantIDs()
  {
    return startingConditions.Covenants;
  }

  public List<string> GetMutatorIDs()
  {
    return startingConditions.Mutators;
  }

  /// <summary>
  /// Returns the stored list itself, so anything the caller adds or removes changes this record's
  /// battle history.
  /// </summary>
  public List<CompletedBattleRecord> GetBattleRecords()
  {
    return completedBattles;
  }

  public int GetSeed()
  {
    return startingConditions.Seed;
  }

  public void SetSeed(int setSeed)
  {
    startingConditions.SetSeed(setSeed);
  }

  public int GetVersion()
  {
    return this.saveVersion;
  }

  public void SetVersion(int setVersion)
  {
    this.saveVersion = setVersion;
  }

  public void SetMainClass(string setID, int setLevel, int championIndex, bool random)
  {
    startingConditions.SetMainClass(setID, setLevel, championIndex, random);
  }

  public string GetMainClassID()
  {
    return startingConditions.Class;
  }

  public int GetMainChampionIndex()
  {
    return startingConditions.MainChampionIndex;
  }


  public int GetStartingConditionsMainClassLevel()
  {
    return startingConditions.ClassLevel;
  }

  public void SetSubClass(string setID, int setLevel, int championIndex, bool random)
  {
    startingConditions.SetSubclass(setID, setLevel, championIndex, random);
  }

  public string GetSubClassID()
  {
    return startingConditions.Subclass;
  }

  public int GetSubChampionIndex()
  {
    return startingConditions.SubChampionIndex;
  }

  public void SetAscensionLevel(int ascensionLevel)
  {
    startingConditions.SetAscensionLevel(ascensionLevel);
  }

  public virtual int GetAscensionLevel()
  {
    return startingConditions.AscensionLevel;
  }

  public void SetSpChallengeId(string id)
  {
    startingConditions.SetSpChallengeId(id);
  }

  public string GetSpChallengeId()
  {
    return startingConditions.SpChallengeId;
  }

  public int GetStartingConditionsSubClassLevel()
  {
    return startingConditions.SubclassLevel;
  }

  public void SetScore(int setScore)
  {
    score = setScore;
  }

  public string GetRunType()
  {
    return runType;
  }

  public void SetRunType(RunType t)
  {
    runType = t.ToString();
  }

  public RunType GetRunTypeEnum()
  {
    // Any string that does not parse as a RunType, including null or empty, falls back to
    // RunType.Class.
    if (Enum.TryParse(GetRunType(), out RunType runType))
    {
      return runType;
    }
    return RunType.Class;
  }

  public string GetChallengeId()
  {
    return challengeId;
  }

  public void SetChallengeId(string setId)
  {
    challengeId = setId;
  }

  public string GetPubSubChannel()
  {
    return pubsubChannel;
  }

  public void SetPubSubChannel(string setChannel)
  {
    pubsubChannel = setChannel;
  }

  public int GetPubSubPresenceTimeout()
  {
    return pubsubPresenceTimeout;
  }

  public void SetPubSubPresenceTimeout(int timeout)
  {
    pubsubPresenceTimeout = timeout;
  }

  public int GetPubSubPresenceInterval()
  {
    return pubsubPresenceInterval;
  }

  public void SetPubSubPresenceInterval(int interval)
  {
    pubsubPresenceInterval = interval;
  }

  public string GetShareCode()
  {
    return initiatorData.ShareCode;
  }

  public void SetInitiatorData(InitiatorData setInitatorData)
  {
    initiatorData = setInitatorData;
  }

  /// <summary>
  /// Daily runs yield the challenge id and Share runs the initiator's share code, while every other
  /// run type leaves result at default (null); an empty id is also turned into null, so callers
  /// only need a null check.
  /// </summary>
  public string GetChallengeOrShareId()
  {
    string result = default;
    switch (GetRunTypeEnum())
    {
      case RunType.Daily:
        result = GetChallengeId();
        break;
      case RunType.Share:
        result = GetShareCode();
        break;
    }

    if (string.IsNullOrEmpty(result))
    {
      return null;
    }

    return result;
  }

  public void SetStartingConditions(StartingConditions setConditions)
  {
    startingConditions = setConditions;
  }
}
