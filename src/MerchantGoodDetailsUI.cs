/*
 * Shows a merchant good through a RewardDetailsUI and fades the good out once it is claimed.
 * Floating rewards start from the reward UI's own root object. Claiming also turns off the
 * reward's interactivity and the canvas raycasts, and shows the optional shadow.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class MerchantGoodDetailsUI : MerchantGoodUIBase
{
    [Space]
    [SerializeField] private RewardDetailsUI rewardUI;
    [SerializeField] private CanvasGroup fadeCanvas;
    [SerializeField] private Image shadow;

    protected override void SetGood(GrantableRewardData data, bool unlocked)
    {
        rewardUI.MarkUnlocked(unlocked);
        rewardUI.Set(data, 0);
    }

    public override void CreateFloatingReward(FloatingRewardManager floatingRewardManager, 
        FloatingRewardUI.Data floatingRewardData, System.Action callback = null)
    {
        floatingRewardManager.CreateFloatingRewardFromObject(floatingRewardData, 
            rewardUI.floatingRewardRoot.gameObject, callback);
    }

    public override void ShowAsClaimed(bool claimed, bool animate)
    {
        base.ShowAsClaimed(claimed, animate);
        rewardUI.ToggleInteractivity(!claimed);
        
        // Claimed goods fade to fully transparent over 0.5 s when animated, and return to opaque
        // when unclaimed.
        var alpha = claimed ? 0 : 1;

        if (animate)
        {
            fadeCanvas.DOFade(alpha, 0.5f);
        }
        else
        {
            fadeCanvas.alpha = alpha;
        }

        fadeCanvas.blocksRaycasts = !claimed;
        if (shadow)
        {
            shadow.enabled = claimed;
        }
    }

    public override void ShowTooltips()
    {
        rewardUI.ForceRelicTooltips();
    }

    void OnDestroy()
    {
        fadeCanvas.DOKill();
    }
}
