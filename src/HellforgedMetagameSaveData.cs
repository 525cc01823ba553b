/*
 * Keeps long-term Hellforged progress across runs: boss defeats per main class, subclass and
 * champion index with the highest covenant level reached, the set of special-challenge ids whose
 * boss was beaten, and the mastery card ids the player has won runs with.
 * TrackHellforgedBossDefeated and TryTrackDivineMastery write this data after a run, and the query
 * methods count or look it up for unlock criteria. The three public criteria objects are
 * serialized with this class.
 */
using System;
using System.Collections.Generic;
using LansaLix.Logging;
using UnityEngine;

[Serializable]
public sealed class HellforgedMetagameSaveData
{
  [Serializable]
  public sealed class HellforgedBossDefeatedData
  {
    public string mainClassId;
    public string subClassId;
    public int defeatCount;
    public int highestCovenantLevel;
    public int championIndex;
  }
  /// <summary>
  /// At most one entry exists for each main class, subclass and champion index triple, because
  /// TrackHellforgedBossDefeated finds an existing entry before adding one.
  /// </summary>
  [SerializeField]
  private List<HellforgedBossDefeatedData> bossDefeatedData = new List<HellforgedBossDefeatedData>();
  /// <summary>
  /// Holds each challenge id only once, so its count is the number of distinct challenges whose
  /// boss was beaten.
  /// </summary>
  [SerializeField]
  private List<string> spChallengeBossDefeatedIds = new List<string>();

  // the card ids the player has won a run with
  [SerializeField]
  private List<string> wonCardIDs = new List<string>();

  [SerializeField]
  public AllClassesDefeatHellforgedBossUnlockedMasteryCriteria allClassesDefeatHellforgedBossUnlockedMasteryCriteria = new AllClassesDefeatHellforgedBossUnlockedMasteryCriteria();

  [SerializeField]
  public AllExpertChallengesDefeatHellforgedBossUnlockedMasteryCriteria allExpertChallengesDefeatHellforgedBossUnlockedMasteryCriteria = new AllExpertChallengesDefeatHellforgedBossUnlockedMasteryCriteria();

  [SerializeField]
  public AllCov25ClassCombosDefeatHellforgedBossUnlockedMasteryCriteria allCov25ClassCombosDefeatHellforgedBossUnlockedMasteryCriteria = 
      new AllCov25ClassCombosDefeatHellforgedBossUnlockedMasteryCriteria();


  public struct RunTrackingParameters
  {
    public string mainClassId;
    public string subClassId;
    public int covenantLevel;
    public string spChallengeId;
    public int championIndex;
  }

  /// <summary>
  /// Records one boss defeat and returns change data only when the highest covenant level for that
  /// class pair and champion rises, otherwise null.
  /// </summary>
  public ChecklistChangeData TrackHellforgedBossDefeated(RunTrackingParameters runTrackingParameters)
  {
    var spChallengeId = runTrackingParameters.spChallengeId;
    if (!string.IsNullOrEmpty(spChallengeId))
    {
      if (!spChallengeBossDefeatedIds.Contains(spChallengeId))
      {
        spChallengeBossDefeatedIds.Add(spChallengeId);
      }
    }

    var mainClassId = runTrackingParameters.mainClassId;
    var subClassId = runTrackingParameters.subClassId;

    var championIndex = runTrackingParameters.championIndex;

    // -1 stands for "never beaten", so a first defeat always reports a rise, even at covenant
    // level 0.
    var oldHighestCovenantLevel = -1;

    var bossDefeatedSaveData = bossDefeatedData.Find(x => x.mainClassId == mainClassId && x.subClassId == subClassId && x.championIndex == championIndex);

    if (bossDefeatedSaveData == null)
    {
      bossDefeatedSaveData = new HellforgedBossDefeatedData()
      {
        mainClassId = mainClassId,
        subClassId = subClassId,
        championIndex = championIndex
      };

      bossDefeatedData.Add(bossDefeatedSaveData);
    }
    else
    {
      oldHighestCovenantLevel = bossDefeatedSaveData.highestCovenantLevel;
    }

    bossDefeatedSaveData.defeatCount++;
    // Example: an entry at level 3 beaten at level 5 becomes 5 and returns old 3, new 5; beaten
    // again at level 2 it stays at 5 and the method returns null, although defeatCount still
    // increases.
    bossDefeatedSaveData.highestCovenantLevel = Mathf.Max(bossDefeatedSaveData.highestCovenantLevel, runTrackingParameters.covenantLevel);

    if (bossDefeatedSaveData.highestCovenantLevel > oldHighestCovenantLevel)
    {
      return new ChecklistChangeData
      {
        feature = ChecklistFeature.ClanComboDivineVictory,
        mainClassId = mainClassId,
        subClassId = subClassId,
        oldValue = oldHighestCovenantLevel,
        newValue = bossDefeatedSaveData.highestCovenantLevel,
        level = championIndex
      };
    }
    else
    {
      return null;
    }
  }

  // returns true if the player won with this card for the first time
  public bool TryTrackDivineMastery(CardState card, AllGameData allGameData)
  {
    // Returns true only the first time this card's mastery id is recorded; later wins with the
    // same card return false without touching the list.
    var masteryCardDataId = card.GetMasteryCardDataID();

    if (!wonCardIDs.Contains(masteryCardDataId))
    {
      wonCardIDs.Add(masteryCardDataId);

      // also track any cards from shared pools when won
      if (card.GetSharedMasteryCards() != null)
      {
        foreach (var sharedMasteryCard in card.GetSharedMasteryCards())
        {
          if (!wonCardIDs.Contains(sharedMasteryCard.GetMasteryCardDataID()))
          {
            wonCardIDs.Add(sharedMasteryCard.GetMasteryCardDataID());
          }
        }
      }
      else
      {
        // The win is still recorded and true is returned even when the shared cards could not be
        // read.
        Log.Warning(LogGroups.Save, $"Trying to TrackCardWin for a card where GetSharedMasteryCards() is null. This probably means it has not had its CardData loaded.");
      }

      return true;
    }

    return false;
  }

  public bool HasWonRunWithCard(string cardDataID)
  {
    return wonCardIDs.Contains(cardDataID);
  }

  /// <summary>
  /// Counts distinct main classes that have any entry, whatever the subclass or champion index.
  /// </summary>
  public int GetNumMainClassesDefeatedHellforgedBoss()
  {
    var defeatedMainClassIDs = new List<string>();
    foreach (var defeatData in bossDefeatedData)
    {
      if (!defeatedMainClassIDs.Contains(defeatData.mainClassId))
      {
        defeatedMainClassIDs.Add(defeatData.mainClassId);
      }
    }
    return defeatedMainClassIDs.Count;
  }

  /// <summary>
  /// Entries for the same main and subclass with different champion indexes add the same
  /// concatenated key to the set, so they count once.
  /// </summary>
  public int GetNumClanCombinationWinsAtOrAboveCovenantLevel(int level)
  {
    var clanCombinationIds = new HashSet<string>();
    foreach (var bossDefData in bossDefeatedData)
    {
      if (bossDefData.defeatCount > 0 && bossDefData.highestCovenantLevel >= level)
      {
        var clanCombinationId = bossDefData.mainClassId + bossDefData.subClassId;
        clanCombinationIds.Add(clanCombinationId);
      }
    }
    return clanCombinationIds.Count;
  }

  /// <summary>
  /// Adds up defeats across every subclass and champion index paired with this main class.
  /// </summary>
  public int GetMainClassBossDefeats(string classId)
  {
    var totalDefeats = 0;
    foreach (var defeatData in bossDefeatedData)
    {
      if (defeatData.mainClassId == classId)
      {
        totalDefeats += defeatData.defeatCount;
      }
    }
    return totalDefeats;
  }

  public int GetNumSpChallengeBossDefeats()
  {
    return spChallengeBossDefeatedIds.Count;
  }

  public bool HasSpChallengeBossDefeat(string id)
  {
    return spChallengeBossDefeatedIds.Contains(id);
  }

  /// <summary>
  /// Returns the highest covenant level for the exact triple, or -1 when it was never beaten, which
  /// is the same sentinel TrackHellforgedBossDefeated uses.
  /// </summary>
  public int GetBossDefeatCovenantLevel(string mainClassId, string subClassId, int mainChampionIndex)
  {
    foreach (var bossDefData in bossDefeatedData)
    {
      if (bossDefData.mainClassId == mainClassId && bossDefData.subClassId == subClassId && bossDefData.championIndex == mainChampionIndex)
      {
        return bossDefData.highestCovenantLevel;
      }
    }
    return -1;
  }
}
