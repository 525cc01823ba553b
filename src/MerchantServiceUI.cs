/*
 * A merchant good view for services that shows the reward's icon, title and description. It hides
 * the icon when there is no sprite, and starts floating rewards from the icon when one is
 * assigned.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MerchantServiceUI : MerchantGoodUIBase
{
    [SerializeField] private Image icon;
    [SerializeField] private TMP_Text titleLabel;
    [SerializeField] private TMP_Text descriptionLabel;

    public override Transform FloatingRewardRoot => this.icon?.transform ?? base.transform;

    protected override void SetGood(GrantableRewardData data, bool unlocked)
    {
        if (this.icon)
        {
            this.icon.sprite = data.RewardSprite;
            this.icon.gameObject.SetActive(data.RewardSprite != null);
        }

        this.titleLabel.OrNull()?.SetTextSafe(data.RewardTitle);
        this.descriptionLabel.OrNull()?.SetTextSafe(data.RewardDescription);
    }
}
