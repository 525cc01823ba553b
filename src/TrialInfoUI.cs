/*
 * A view that shows a trial's reward. Set activates the view and fills in the icon, the title and,
 * when a description key exists, a Default-style tooltip. Clear hides the view.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class TrialInfoUI : MonoBehaviour, IDataView<TrialData>
{
    [SerializeField] private Image rewardIcon;
    [SerializeField] private TMP_Text rewardTitleLabel;
    [SerializeField] private TooltipProviderComponent tooltipProvider;

    public void Clear()
    {
        gameObject.SetActive(false);
    }

    public void Set(TrialData data, int index = 0)
    {
        // Null data leaves the view as it was, neither shown nor hidden.
        if (data == null)
        {
            return;
        }

        gameObject.SetActive(true);
        
        rewardTitleLabel?.SetTextSafe(data.Reward.RewardTitle);

        if (rewardIcon != null)
        {
            rewardIcon.sprite = data.Reward.RewardSprite;
        }
        
        // The tooltip is only set when a description key exists. Otherwise it keeps whatever it
        // showed before.
        if (data.Reward.RewardDescriptionKey != null)
        {
            // The description is localized here before being handed to the tooltip, using the
            // Default design.
            tooltipProvider.SetTooltipLocalized(null,
                data.Reward.RewardDescriptionKey.Localize(),
                TooltipDesigner.TooltipDesignType.Default);
        }
    }
}
