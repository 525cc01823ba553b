/*
 * Shows this message UI with text localized from an inspector-set key.
 */
using UnityEngine;

public class BattleTimerWarningMessageUI : MessageUI
{
    [SerializeField, LocalizedTextKey]
    private string messageTextKey;

    public void Show()
    {
        ShowMessage(messageTextKey.Localize());
    }
}
