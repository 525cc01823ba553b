/*
 * One page of run results: the runs as serialized strings plus the total page count and current
 * page. Parsed RunAggregateData objects are attached afterwards with SetRuns, and GetRuns returns
 * null until that is done.
 */
using System;
using UnityEngine;

[Serializable]
public sealed class RunAggregateDatas
{
  [SerializeField]
  private string[] gameRuns;

  
  [SerializeField]
  private int pageCount;

  
  [SerializeField]
  private int currentPage;

  /// <summary>
  /// Lacks SerializeField, so it is not serialized with the page and has to be set through SetRuns.
  /// </summary>
  private RunAggregateData[] runAggregateRuns;

  
  public string[] GetRunsAsStrings()
  {
    return gameRuns;
  }

  public RunAggregateData[] GetRuns()
  {
    return runAggregateRuns;
  }

  public int GetTotalPageCount()
  {
    return this.pageCount;
  }

  public int GetCurrentPage()
  {
    return this.currentPage;
  }

  public RunAggregateDatas(string[] gameRuns, int pageCount, int currentPage)
  {
    this.gameRuns = gameRuns;
    this.pageCount = pageCount;
    this.currentPage = currentPage;
  }

  public void SetRuns(RunAggregateData[] runAggregateRuns)
  {
    this.runAggregateRuns = runAggregateRuns;
  }
}
