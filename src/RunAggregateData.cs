/*
 * Summary of a finished run, built by Reset from the live run save, metagame and DLC data. It
 * stores the deck, blessings, covenants, HP and gold history, victory, timing, battle-mode rank
 * and crystals, and ToString turns the whole object into JSON. MinimalData carries a small subset
 * of these fields and can rebuild a sparse RunAggregateData from them, e.g. for listing runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using LansaLix;
using UnityEngine;

[Serializable]
public sealed class RunAggregateData : BaseSaveData
{
  // API Save Data
  [SerializeField, HideInInspector, ReadOnly]
  private int numBattlesWon = 0;
  [SerializeField, HideInInspector, ReadOnly]
  private List<CardState> cards = null;
  [SerializeField, HideInInspector, ReadOnly]
  private List<RelicState> blessings = null;
  [SerializeField, HideInInspector, ReadOnly]
  private List<CovenantState> covenants = null;
  [SerializeField, HideInInspector, ReadOnly]
  private List<MutatorState> mutators;
  [SerializeField, HideInInspector, ReadOnly]
  private List<int> hpOverTime;
  [SerializeField, HideInInspector, ReadOnly]
  private int gold;
  [SerializeField, HideInInspector, ReadOnly]
  private List<int> goldOverTime;
  [SerializeField, HideInInspector, ReadOnly]
  private bool victory;
  [SerializeField, HideInInspector, ReadOnly]
  private double runTime;
  [SerializeField, HideInInspector, ReadOnly]
  private string saveDate;
  [SerializeField, HideInInspector, ReadOnly]
  private bool isBattleMode;
  [SerializeField, HideInInspector, ReadOnly]
  private int ssId;
  [SerializeField, HideInInspector, ReadOnly]
  private int battleModeRank;
  [SerializeField, HideInInspector, ReadOnly]
  private List<WinStreak> winStreaksStats;
  [SerializeField, HideInInspector, ReadOnly]
  private int crystals;
  [SerializeField, HideInInspector, ReadOnly]
  private List<CardState> mergedCards = null;
  [SerializeField, HideInInspector, ReadOnly]
  private bool isPublic;
  [SerializeField, HideInInspector, ReadOnly]
  private bool isFull;
  [SerializeField, HideInInspector, ReadOnly]
  private bool isModded;

  public override string ToString()
  {
    return JsonUtility.ToJson(this);
  }
  public List<RelicState> GetBlessings()
  {
    return blessings;
  }

  public List<CardState> GetCards()
  {
    return cards;
  }

  public List<CardState> GetMergedCards()
  {
    return mergedCards;
  }

  public bool GetVictory()
  {
    // In battle mode only first place counts as a victory, and the stored victory flag is ignored.
    return startingConditions.IsBattleMode ? (battleModeRank == 1) : victory;
  }

  public int GetBattleModeRank()
  {
    return battleModeRank;
  }

  public void SetBattleModeRank(int rank)
  {
    this.battleModeRank = rank;
  }

  public int GetScore()
  {
    return score;
  }

  public int GetFinalGold()
  {
    return gold;
  }

  public TimeSpan GetRunTime()
  {
    return TimeSpan.FromSeconds(runTime);
  }

  public DateTime GetSaveDate()
  {
    // Falls back to the current UTC time from LocalizationUtil when saveDate is missing or does
    // not parse.
    var result = DateTime.TryParse(saveDate, out var date) ? date : LocalizationUtil.GetUtcFromCultureCalendar();
    return result;
  }

  public string GetSaveDateString()
  {
    return saveDate;
  }

  public bool IsBattleMode()
  {
    return isBattleMode;
  }

  public int GetNumBattlesWon()
  {
    return numBattlesWon;
  }

  public List<WinStreak> WinStreaksStats
  {
    get => winStreaksStats;
  }

  public int GetCrystals()
  {
    return this.crystals;
  }

  public bool IsFull()
  {
    return isFull;
  }
  public bool IsPublic()
  {
    // Multiplayer run types always count as public, whatever the stored flag says.
    return RunTypeUtil.IsMultiplayer(GetRunTypeEnum()) || isPublic;
  }

  public void SetPublic(bool isPublic)
  {
    this.isPublic = isPublic;
  }

  public void SetFull(bool isFull)
  {
    this.isFull = isFull;
  }

  /// <summary>
  /// Copies the run's state into this summary. It needs the save manager for the victory check and
  /// the DLC crystals, the metagame data for win streaks, and the balance data for scoring.
  /// </summary>
  public void Reset(SaveManager saveManager, SaveData saveData, MetagameSaveData metagameSaveData, BalanceData balanceData)
  {
    buildVersion = saveData.GetBuildVersion();

    analyticsPlayerId = saveData.GetAnalyticsPlayerId();
    analyticsPlayerFriendlyName = saveData.GetAnalyticsPlayerFriendlyName();

    id = saveData.GetID();
    saveVersion = saveData.GetVersion();

    score = saveData.GetScore(balanceData);
    runType = saveData.GetRunType();
    challengeId = saveData.GetChallengeId();

    startingConditions = saveData.GetStartingConditions();
    initiatorData = saveData.GetInitiatorData();

    completedBattles = saveData.GetBattleRecords();

    gold = saveData.GetGold();

    this.numBattlesWon = saveData.GetNumBattlesWon();

    cards = saveData.GetDeckState();
    mergedCards = saveData.GetMergedCardStates();
    blessings = saveData.GetBlessings();
    covenants = saveData.GetCovenants();
    mutators = saveData.GetMutators();
    hpOverTime = saveData.GetTowerHPOverTime();
    goldOverTime = saveData.GetGoldOverTime();

    runTime = saveData.GetRunTime().TotalSeconds;
    // Writes the time as UTC with microseconds in the invariant culture, so the text does not
    // depend on the device locale.
    saveDate = DateTime.UtcNow.ToString("yyyy'-'MM'-'dd' 'HH':'mm':'ss'.'ffffff", CultureInfo.InvariantCulture);

    victory = saveData.IsVictorious(saveManager);

    isBattleMode = saveData.GetStartingConditions().IsBattleMode;
    ssId = saveData.GetSsId();
    battleModeRank = saveData.GetBattleModeRank();

    // A freshly built summary always starts private and full.
    isPublic = false;
    isFull = true;

    isModded = AppManager.PlatformServices.AreAnyModsNonCosmetic();

    // Uses 0 crystals when no Hellforged save data is returned.
    crystals = saveManager.GetDlcSaveData<HellforgedSaveData>(DLC.Hellforged)?.GetCrystals() ?? 0;
    winStreaksStats = metagameSaveData.GetBestWinStreaks();
  }

  /// <summary>
  /// Small, read-only snapshot of the fields needed to list or identify a run, created from a full
  /// summary or used to rebuild a sparse one.
  /// </summary>
  public class MinimalData
  {
    public readonly string userId;
    public readonly string runId;

    public readonly int Score;

    public readonly string runType;

    public readonly string classId;
    public readonly int classLevel;

    public readonly string subclassId;
    public readonly int subclassLevel;

    public readonly int ascensionLevel;

    public readonly bool isBattleMode;
    
    public readonly string spChallengeId;
    public readonly string shareCode;

    public readonly int numBattlesWon;

    public readonly string SaveDate;

    public readonly bool victory;
    public readonly int battleModeRank;

    public MinimalData()
    {

    }

    public MinimalData(RunAggregateData run)
    {
      userId = run.GetAnalyticsPlayerId();
      runId = run.GetID();
      // As a nested class it reads the run's non-public fields directly.
      Score = run.score;
      runType = run.runType;
      classId= run.startingConditions.Class;
      classLevel = run.startingConditions.ClassLevel;
      subclassId= run.startingConditions.Subclass;
      subclassLevel = run.startingConditions.SubclassLevel;
      ascensionLevel = run.startingConditions.AscensionLevel;
      isBattleMode = run.startingConditions.IsBattleMode;
      spChallengeId = run.startingConditions.SpChallengeId;
      shareCode = run.initiatorData.ShareCode;
      numBattlesWon = run.numBattlesWon;
      SaveDate = run.saveDate;
      victory = run.victory;
      battleModeRank = run.battleModeRank;
    }

    public RunAggregateData CreateRunAggregateData()
    {
      // The rebuilt summary has only these fields set; its deck, blessings, history lists and
      // other data keep their defaults.
      RunAggregateData runAggregateData = ScriptableObject.CreateInstance<RunAggregateData>();
      runAggregateData.analyticsPlayerId = userId;
      runAggregateData.id = runId;
      runAggregateData.score = Score;
      runAggregateData.runType = runType;
      // Champion indexes are not kept in MinimalData, so both are restored as 0 and not random.
      runAggregateData.startingConditions.SetMainClass(classId, classLevel, 0, false);
      runAggregateData.startingConditions.SetSubclass(subclassId, subclassLevel, 0, false);
      runAggregateData.startingConditions.SetAscensionLevel(ascensionLevel);
      runAggregateData.startingConditions.SetIsBattleMode(isBattleMode);
      runAggregateData.startingConditions.SetSpChallengeId(spChallengeId);
      // initiatorData is modified through the field itself, so the struct is updated in place
      // rather than a copy.
      runAggregateData.initiatorData.SetShareCode(shareCode);
      runAggregateData.numBattlesWon = numBattlesWon;
      runAggregateData.saveDate = SaveDate;
      runAggregateData.victory = victory;
      runAggregateData.isBattleMode = isBattleMode;
      runAggregateData.battleModeRank = battleModeRank;
      return runAggregateData;
    }
  }


}
