using System;
using UnityEngine;

/// <summary>
/// Data to start a battle with.
/// </summary>
[Serializable]
public class BattleStartData
{
    #region Members

    [SerializeField]
    private int battleWarmup;

    [SerializeField]
    private string shareCode;
    
    [SerializeField]
    private LansaLix.DLC enabledDlc;

    #endregion

    #region Getters

    public int GetBattleWarmup() { return battleWarmup; }
    
    public string GetShareCode() { return shareCode; }
    
    public LansaLix.DLC GetEnabledDlc() { return enabledDlc; }

    #endregion

    #region Initialization

    public void Initialize(BalanceData balanceData, string shareCode = null, bool hellforgedMode = false)
    {
        // The balance duration is truncated to whole units by the int cast.
        battleWarmup = (int)balanceData.GetBattleModeDuration(0);
        this.shareCode = shareCode;
        // Only one DLC value is stored: Hellforged when that mode is on, otherwise None.
        this.enabledDlc = hellforgedMode ? LansaLix.DLC.Hellforged : LansaLix.DLC.None;
    }

    #endregion
}
