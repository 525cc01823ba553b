/*
 * Shows a label naming the kind of run whenever it is not a plain class run or single-player
 * challenge data exists. Refresh picks the text by priority: challenge name, custom run, daily
 * run, battle mode, and finally the challenge or share id. The share icon appears only in that
 * last case. The tooltip is enabled only for multiplayer run types.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChallengeInfoUI : MonoBehaviour
{
    [SerializeField]
    private Image shareIcon;

    [SerializeField]
    private TMP_Text label;

    [SerializeField]
    private TooltipProviderComponent tooltipProvider;

    [SerializeField, LocalizedTextKey]
    private string dailyChallengeKey;

    [SerializeField, LocalizedTextKey]
    private string battleModeKey;

    [SerializeField, LocalizedTextKey]
    private string customRunKey;

    public void Refresh(SaveManager saveManager)
    {
        var 	runType         = saveManager.GetRunType();
        var 	spChallengeData = saveManager.GetSpChallengeData();

        // A Class run with no challenge data hides the panel and skips the rest of the method.
        var showChallengeInfo = runType != RunType.Class || spChallengeData != null;
        gameObject.SetActive(showChallengeInfo);

        if (showChallengeInfo)
        {
            // Reset on every refresh; only the share-id branch turns it back on.
            shareIcon.gameObject.SetActive(false);

            if (spChallengeData != null)
            {
                TextMeshProHelper.SetTextSafe(label, spChallengeData.GetName());
            }
            else if (runType == RunType.Custom)
            {
                TextMeshProHelper.SetTextSafe(label, customRunKey.Localize());
            }
            else if (runType == RunType.Daily)
            {
                TextMeshProHelper.SetTextSafe(label, dailyChallengeKey.Localize());
            }
            else if (saveManager.IsBattleMode())
            {
                TextMeshProHelper.SetTextSafe(label, battleModeKey.Localize());
            }
            else
            {
                shareIcon.gameObject.SetActive(true);
                TextMeshProHelper.SetTextSafe(label, saveManager.GetChallengeOrShareId());
            }

            tooltipProvider.enabled = runType.IsMultiplayer();
        }
    }
}
