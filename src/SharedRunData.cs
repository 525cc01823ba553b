/*
 * Save record holding a list of share codes and an optional player id. It turns itself into JSON
 * with Unity's JsonUtility.
 */
using System;
using UnityEngine;

[Serializable]
public class SharedRunData : BaseSaveData
{
    [SerializeField]
    private string[] shareCodes;

    public string[] GetShareCodes() {
        return shareCodes;
    }

    public override string ToString() {
        return JsonUtility.ToJson(this);
    }

    public void Initialize(string[] shareCodes, string analyticsPlayerId = null) {
        this.analyticsPlayerId = analyticsPlayerId;
        this.shareCodes = shareCodes;
    }
}
