/*
 * Shows a player's rank badge. Ranks of 0 or below hide it, rank 1 uses the leader background, and
 * any higher rank uses the normal background with the localized rank number.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RankIndicator : MonoBehaviour
{
    [SerializeField] private Image leaderBackground;
    [SerializeField] private Image normalBackground;
    [SerializeField] private TMP_Text rankLabel;
    
    [SerializeField, LocalizedTextKey] private string rankFormatKey;

    public void Set(int rank)
    {
        // PLAYER_RANK_UNSET (-1) and unranked entries (0) both hide the whole object.
        gameObject.SetActive(rank > 0);
        if (rank > 0)
        {
            bool isFirst = rank == 1;
            leaderBackground.enabled = isFirst;
            normalBackground.enabled = !isFirst;
            
            TextMeshProHelper.SetTextSafe(rankLabel, LocalizationUtil.LocalizeWithNumber(rankFormatKey, rank));
        }
    }
}
