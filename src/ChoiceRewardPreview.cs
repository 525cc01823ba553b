/*
 * Shows a tooltip listing the rewards a story choice would grant, and turns those rows into
 * floating reward animations when the choice is picked. SetUp must run first, because the managers
 * it stores go into every row's preview data and status effects. Show builds one preview entry per
 * displayable reward, refills the layout's rows, and activates and places the tooltip only when
 * some reward has a preview type other than None. SelectReward then walks the current rows and
 * spawns a floating reward from each card or relic row. Hide deactivates the tooltip and empties
 * the row list.
 */
using System.Collections.Generic;
using LansaLix.Logging;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// When storybook choice options indicate an upcoming reward, this script gathers and displays that reward
/// </summary>
public class ChoiceRewardPreview : PreviewTooltip
{
    [SerializeField] private LayoutGroup rewardDetailsLayout;
    private List<RewardDetailsUI> rewardItems;

    private SaveManager saveManager;
    private StatusEffectManager statusEffectManager;
    private RelicManager relicManager;
    private RectTransform rectTransform;

    public void SetUp(SaveManager saveManager, StatusEffectManager statusEffectManager, RelicManager relicManager)
    {
        this.saveManager = saveManager;
        this.statusEffectManager = statusEffectManager;
        this.relicManager = relicManager;

        // Stores this object's RectTransform in the inherited previewRectTransform field.
        previewRectTransform = GetComponent<RectTransform>();
    }

    public void Show(StoryChoiceItem choiceItem)
    {
        if (choiceItem == null)
        {
            return;
        }
        
        var shouldShowTooltip = false;
        
        var rewardPreviewData = new List<RewardDetailsUI.RewardPreviewData>();
        
        // Passing false asks for the choice's displayable rewards rather than the full list that
        // GetDeckRewardInfo searches for deck rewards.
        foreach (var rewardInfo in choiceItem.GetRewardsInfo(false))
        {
            // The tooltip appears only if at least one reward is more than None; None-only
            // choices still populate items but stay hidden.
            if (rewardInfo.previewType != StoryChoiceData.PreviewType.None)
            {
                shouldShowTooltip = true;
            }
            rewardPreviewData.Add(new RewardDetailsUI.RewardPreviewData(rewardInfo, saveManager, relicManager));
        }

        // Resets the rows built by the previous Show before the list is replaced, because
        // PopulateViewList fills the same layout again.
        ResetRewards();
        rewardItems = GameObjectUtil.PopulateViewList<RewardDetailsUI.RewardPreviewData, RewardDetailsUI>(rewardDetailsLayout, rewardPreviewData);
        // Rows get the status effect manager only after population, so each freshly filled row
        // receives it.
        rewardItems.ForEach(ui => ui.SetStatusEffectManager(statusEffectManager));

        if (shouldShowTooltip)
        {
            gameObject.SetActive(true);
            var choiceItemRectTransform = choiceItem.GetComponent<RectTransform>();
            Place(choiceItemRectTransform);
        }
    }

    public void Hide()
    {
        gameObject.SetActive(false);
        // After clearing, a later ResetRewards finds no rows, and SelectReward returns early
        // because the object is inactive.
        rewardItems?.Clear();
    }

    public void SelectReward(FloatingRewardManager floatingRewardManager)
    {
        if (!gameObject.activeSelf || floatingRewardManager == null)
        {
            return;
        }

        // Only rows mapped to Card or Relic fly off; rows of Relic, None and Card spawn two
        // floating rewards.
        foreach (var rewardItem in rewardItems)
        {
            var rewardType = GetRewardType(rewardItem.previewType);
            if (rewardType == RewardType.Generic)
            {
                continue;
            }
            
            rewardItem.HideTooltips();

            var floatingData = new FloatingRewardUI.Data()
            {
                type = rewardType
            };

            floatingRewardManager.CreateFloatingRewardFromObject(floatingData, rewardItem.floatingRewardRoot.gameObject);
        }
    }

    /// <summary>
    /// Card and Reward both map to Card and Relic maps to Relic; every other type, None included,
    /// stays Generic and SelectReward skips it.
    /// </summary>
    private RewardType GetRewardType(StoryChoiceData.PreviewType previewType)
    {
        RewardType floatingRewardType = RewardType.Generic;
        
        switch (previewType)
        {
            case StoryChoiceData.PreviewType.Card:
            case StoryChoiceData.PreviewType.Reward:
                floatingRewardType = RewardType.Card;
                break;
                
            case StoryChoiceData.PreviewType.Relic:
                floatingRewardType = RewardType.Relic;
                break;
        }

        return floatingRewardType;
    }

    private void ResetRewards()
    {
        rewardItems?.ForEach(ui => ui.Reset());
    }
}
