/*
 * Displays one story choice's text and optional note, controls whether it can be picked, and
 * exposes the rewards attached to its data. Set shows the item, stores the data and makes it
 * interactable only if the choice's condition passed; Clear just hides it. PresentDeckReward finds
 * the first deck reward among all rewards, looks up its reward data by key, and hands it to the
 * story's ink writer with the callback.
 */
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;
using TMPro;
using UnityEngine;

public class StoryChoiceItem : MonoBehaviour, IDataView<StoryChoiceData>
{
    [SerializeField]    private TMP_Text                    label;
    [SerializeField]    private TMP_Text                    optionalRewardLabel;
    
    
    private             GameUISelectableButton              _button;
    
    private             CanvasGroup                         _canvasGroup;
    /// <summary>
    /// Opacity for items that are neither interactable nor marked as chosen.
    /// </summary>
    private const float DISABLED_ALPHA = 0.25F;

    private StoryChoiceData choiceData;

    public GameUISelectableButton button => _button;
    public Ink.Runtime.Choice choice => choiceData.choice;
    public int choiceIndex => choice.index;
    public string choiceText => choice.text;

    public void Clear()
    {
        this.gameObject.SetActive(false);
    }

    public void Set(StoryChoiceData data, int index)
    {
        this.gameObject.SetActive(true);
        
        TextMeshProHelper.SetTextSafe(label, data.choice.text);
        
        // Hidden first so a reused item does not keep the previous choice's note when the new one
        // has none.
        optionalRewardLabel.gameObject.SetActive(false);
        
        if (!string.IsNullOrEmpty(data.choice.optionalText))
        {
            optionalRewardLabel.gameObject.SetActive(true);
            TextMeshProHelper.SetTextSafe(optionalRewardLabel, $"({data.choice.optionalText})");
        }
        
        choiceData = data;

        this.SetInteractable(data.choice.conditionPassed);
    }

    public void SetInteractable(bool interactable, bool markAsChosen = false) {
        // The button and canvas group are fetched once and then cached.
        _button = _button ?? GetComponent<GameUISelectableButton>();
        if (_button) {
            _button.interactable = interactable;
        }
        // markAsChosen keeps full opacity on a disabled item: interactable false with markAsChosen
        // true gives alpha 1 and an unclickable button.
        var useActiveVisuals = interactable || markAsChosen;
        label.color = Color.white;
        _canvasGroup = _canvasGroup ?? GetComponent<CanvasGroup>();
        if (_canvasGroup) {
            _canvasGroup.alpha = useActiveVisuals ? 1 : DISABLED_ALPHA;
        }
    }

    // Convenience method to handle multiple rewards
    public List<StoryChoiceData.RewardInfo> GetRewardsInfo(bool includeDeckRewards = true)
    {
        if(includeDeckRewards)
        {
            // Returns null when Set has not yet stored data.
            return choiceData?.GetRewardsInfo();
        }

        return choiceData?.GetDisplayableRewardsInfo();
    }

    public bool IsDeckReward()
    {
        return GetDeckRewardInfo() != null;
    }

    public StoryChoiceData.RewardInfo GetDeckRewardInfo()
    {
        foreach(var rewardInfo in GetRewardsInfo(true))
        {
            if (rewardInfo.previewType == StoryChoiceData.PreviewType.DeckReward)
            {
                return rewardInfo;
            }
        }
        return null;
    }

    public void PresentDeckReward(SaveManager saveManager, StoryManager storyManager, System.Action rewardGrantedCallback)
    {
        var deckReward = GetDeckRewardInfo();
        if(deckReward == null)
        {
            // Logs and returns without invoking rewardGrantedCallback, as does a failed lookup
            // below.
            Log.Error(LogGroups.StoryEvents, "Trying to go through Deck Reward flow for event that does not have a Deck Reward");
            return;
        }
                
        var rewardKey = deckReward.dataKey;
        var deckRewardData = saveManager.GetAllGameData().FindRewardDataByName(rewardKey);
        if (deckRewardData == null) {
            Log.Error(LogGroups.StoryEvents, "Could not find RewardData with name {0}", rewardKey);
            return;
        }
        storyManager.InkWriter.GrantDeckReward(deckRewardData, rewardGrantedCallback);
    }
}
