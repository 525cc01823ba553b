/*
 * Error report record that reuses the base save fields, sets the build number, user id and error
 * text in Initialize, and turns itself into JSON through ToString.
 */
using LansaLix;
using UnityEngine;

public class ErrorTrackingData : BaseSaveData
{
  [SerializeField]
  private string errorText = null;

  public override string ToString()
  {
    // JsonUtility writes the serialized fields, both inherited and local, so the JSON carries the
    // base identity fields alongside errorText.
    return JsonUtility.ToJson(this);
  }
  public void Initialize(string userId, string errorText)
  {
    buildVersion = new BuildVersion(false)
    {
      number = AppManager.BuildNumber
    };
    this.analyticsPlayerId = userId;
    this.errorText = errorText;
  }
}
