/*
 * Shows Sp challenge progress as a segmented meter, a current-of-maximum label and a tooltip that
 * lists challenges by state. The component hides itself while the feature is locked. Each
 * challenge goes into exactly one of three lists: divine completion is checked first, then plain
 * completion, otherwise incomplete. The list sizes feed the meter and label, and each non-empty
 * list becomes a tooltip entry.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class SpChallengeProgressUI : MonoBehaviour
{
    [SerializeField] private BalanceData balanceData;
    [SerializeField] private TwoColorSegmentedMeter segmentedMeter;
    [SerializeField] private TooltipProviderComponent tooltipProvider;
    [SerializeField] private TMP_Text label;

    [Space]
    [SerializeField, LocalizedTextKey(false)] private string progressFormatKey;
    [SerializeField, LocalizedTextKey(false)] private string tooltipTitleKey;
    [SerializeField, LocalizedTextKey(false)] private string tooltipBodyKey;

    [Space]
    [SerializeField, LocalizedTextKey(false)] private string tooltipCompletedTitleKey;
    [SerializeField, LocalizedTextKey(false)] private string tooltipIncompleteTitleKey;
    [SerializeField, LocalizedTextKey(false)] private string tooltipDivineCompletedTitleKey;
    [SerializeField, LocalizedTextKey(false)] private string tooltipListDividerKey;

    public void Initialize(MetagameSaveData metagameSaveData)
    {
        bool unlocked = metagameSaveData.IsFeatureUnlocked(MetagameSaveData.UnlockedFeature.SpChallenges);

        // When locked, the object is hidden and none of the setup below runs.
        gameObject.SetActive(unlocked);

        if (unlocked)
        {
            List<string> completedWithDivineNames = new List<string>();
            List<string> completedNames = new List<string>();
            List<string> notCompletedNames = new List<string>();

            foreach (SpChallengeData challenge in balanceData.GetSpChallenges())
            {
                string challengeName = challenge.GetName();

                // Divine completion is checked first, so a challenge completed both ways is listed
                // only under the divine title.
                if (metagameSaveData.HasCompletedSpChallengeWithDivineVictory(challenge.GetID()))
                {
                    completedWithDivineNames.Add(challengeName);
                }
                else if (metagameSaveData.HasCompletedSpChallenge(challenge.GetID()))
                {
                    completedNames.Add(challengeName);
                }
                else
                {
                    notCompletedNames.Add(challengeName);
                }
            }

            // Divine completions also count as completed. For example, 2 divine, 3 plain and 5
            // incomplete give current 5 and max 10.
            int currentCount = completedWithDivineNames.Count + completedNames.Count;
            int maxCount = currentCount + notCompletedNames.Count;
            // The meter receives the total completed, the divine subset of that total and the
            // maximum.
            segmentedMeter.Initialize(currentCount, completedWithDivineNames.Count, maxCount);
            label.SetTextSafe(string.Format(progressFormatKey.Localize(), currentCount, maxCount));

            if(tooltipProvider)
            {
                // Clearing first keeps repeated Initialize calls from stacking tooltips.
                tooltipProvider.ClearTooltips();
                // The general entry always comes first, followed by the divine, completed and
                // incomplete entries in that order.
                tooltipProvider.AddTooltip(new TooltipContent(tooltipTitleKey.Localize(), $"<i>{tooltipBodyKey.Localize()}</i>", TooltipDesigner.TooltipDesignType.DefaultWide));
                if (completedWithDivineNames.Count > 0)
                {
                    string body = LocalizationUtil.FormatListWithDivider(completedWithDivineNames, tooltipListDividerKey);
                    tooltipProvider.AddTooltip(new TooltipContent(tooltipDivineCompletedTitleKey.Localize(), body, TooltipDesigner.TooltipDesignType.DefaultWide));
                }
                if (completedNames.Count > 0)
                {
                    string body = LocalizationUtil.FormatListWithDivider(completedNames, tooltipListDividerKey);
                    tooltipProvider.AddTooltip(new TooltipContent(tooltipCompletedTitleKey.Localize(), body, TooltipDesigner.TooltipDesignType.DefaultWide));
                }
                if (notCompletedNames.Count > 0)
                {
                    string body = LocalizationUtil.FormatListWithDivider(notCompletedNames, tooltipListDividerKey);
                    tooltipProvider.AddTooltip(new TooltipContent(tooltipIncompleteTitleKey.Localize(), body, TooltipDesigner.TooltipDesignType.DefaultWide));
                }
            }
        }
    }
}
