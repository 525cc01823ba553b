/*
 * Swaps the claim button's text between the localized claim and claimed keys each time the base
 * view changes its claimed state.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ClaimableRewardItemUI : RewardItemUI
{
    [Space]
    [SerializeField]
    private TMP_Text claimButtonLabel;
    [SerializeField]
    [LocalizedTextKey(false)]
    private string claimButtonKey;
    [SerializeField]
    [LocalizedTextKey(false)]
    private string claimedButtonKey;

    public override void ShowAsClaimed(bool claimed, bool instantly = false)
    {
        base.ShowAsClaimed(claimed, instantly);
        claimButtonLabel?.SetTextSafe((claimed ? claimedButtonKey : claimButtonKey).Localize());
    }
}
