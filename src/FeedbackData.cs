/*
 * Player feedback record built on the base save fields: Initialize fills in the build number,
 * player identity, the related save's id, the feedback text and the current network environment,
 * and ToString serializes the whole object to JSON for sending or storage.
 */
using System;
using LansaLix;
using UnityEngine;

[Serializable]
public sealed class FeedbackData : BaseSaveData
{
  [SerializeField]
  private string text = null;
  [SerializeField]
  private string networkEnvironment = null;

  public override string ToString()
  {
    return JsonUtility.ToJson(this);
  }

  public string GetText()
  {
    return text;
  }

  public string GetNetworkEnvironment()
  {
    return this.networkEnvironment;
  }

  public void Initialize(string analyticsPlayerId, string analyticsPlayerFriendlyName, string saveId, string feedbackText)
  {
    buildVersion = new BuildVersion(false)
    {
      number = AppManager.BuildNumber
    };
    this.analyticsPlayerId = analyticsPlayerId;
    this.analyticsPlayerFriendlyName = analyticsPlayerFriendlyName;
    // The generated GUID is replaced by the given save id, so the feedback carries that save's id.
    this.id = saveId;
    this.text = feedbackText;
    // The environment is captured as its enum name at Initialize time and does not follow later
    // configuration changes.
    this.networkEnvironment = AppManager.EnvironmentConfig.Environment.ToString();
  }
}
