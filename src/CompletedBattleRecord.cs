/*
 * Serializable record of one finished battle, with helpers that read its score event and trial id.
 */
using System;

[Serializable]
public sealed class CompletedBattleRecord
{
  public ScoreEvent scoreEvent = ScoreEvent.NONE;
  public int battleIndex;
  public int scenarioIndex;
  public int turnsLasted;
  public int totalTurns;
  public int healthLost;
  public string trialID;
  public float bossHPRemaining;

  public bool HasScoreEvent()
  {
    return !(scoreEvent == ScoreEvent.NONE);
  }
  public bool WasTrialEnabled()
  {
    return !string.IsNullOrEmpty(trialID);
  }
  /// <summary>
  /// A battle counts as won when it has a score event that is neither NONE nor one of the three
  /// loss events, e.g. NormalBattleLoss gives false.
  /// </summary>
  public bool WonBattle()
  {
    return scoreEvent != ScoreEvent.NONE && scoreEvent != ScoreEvent.BossBattleLoss && scoreEvent != ScoreEvent.HardBattleLoss && scoreEvent != ScoreEvent.NormalBattleLoss;
  }
}
