/*
 * Serializable value type holding the share code and analytics identity of whoever started a run.
 * Because it is a struct, its setters change only the copy they are called on: a stored field is
 * updated in place, but a value returned from a getter is not.
 */
using System;
using UnityEngine;

[Serializable]
public struct InitiatorData
{
  [SerializeField]
  private string shareCode;

  public string ShareCode => shareCode;

  [SerializeField]
  private string analyticsPlayerId;

  [SerializeField]
  private string analyticsPlayerFriendlyName;

  public string GetAnalyticsPlayerId()
  {
    return analyticsPlayerId;
  }

  public string GetAnalyticsPlayerFriendlyName()
  {
    return this.analyticsPlayerFriendlyName;
  }
  
  public void SetShareCode(string shareCode)
  {
    this.shareCode = shareCode;
  }

  public void SetAnalyticsFriendlyName(string name)
  {
    this.analyticsPlayerFriendlyName = name;
  }
}
