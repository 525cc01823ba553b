/*
 * Runtime, serializable record of a pending follow-up story event. The constructor copies the
 * event and its victory flag, then wraps each condition in a FollowupConditionState stamped with
 * the current distance. After a save loads, LoadFromFile resolves the event and each condition's
 * card by ID. CanShow then requires every condition to pass, and a list with no conditions counts
 * as passing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class FollowupEventState : EventState, IFromFileLoadable
{
    /// <summary>
    /// Persisted ID that LoadFromFile uses to restore StoryEventData.
    /// </summary>
    [SerializeField]
    private string storyEventDataId;

    [SerializeField]
    private bool canShowAfterVictory;
    public bool CanShowAfterVictory => canShowAfterVictory;

    [SerializeField]
    private List<FollowupConditionState> conditions;

    /// <summary>
    /// Set by the constructor and restored by LoadFromFile from storyEventDataId.
    /// </summary>
    public StoryEventData StoryEventData { get; private set; }

    public FollowupEventState(FollowupEventData followupData, int currentDistance)
    {
        this.StoryEventData = followupData.StoryEventData;
        this.storyEventDataId = StoryEventData.GetID();
        this.canShowAfterVictory = followupData.CanShowAfterVictory;
        SetupConditions(followupData.Conditions, currentDistance);
    }

	public bool LoadFromFile(AllGameData allGameData, SaveManager saveManager)
    {
        var storyEventData = allGameData.FindStoryEventData(this.storyEventDataId);
        if (storyEventData == null)
        {
            return false;
        }

        this.StoryEventData = storyEventData;

        // Returns at the first condition that fails to load, leaving any later conditions
        // unresolved.
        foreach (var condition in this.conditions)
        {
            if (!condition.LoadFromFile(allGameData, saveManager))
            {
                return false;
            }
        }

        return true;
    }

    public bool CanShow(SaveManager saveManager)
    {
        var canFollowUp = true;

        if (this.conditions != null)
        {
            // One params object serves every condition. Each FollowupConditionState sets its own
            // startDistance on it before checking.
            var followupConditionParams = new ConditionParams
            {
                saveManager = saveManager
            };

            foreach (var condition in this.conditions)
            {
                // Because && short-circuits, conditions after the first failing one are not
                // evaluated. With an empty list the result stays true.
                canFollowUp = canFollowUp && condition.IsConditionMet(followupConditionParams);
            }
        }

        return canFollowUp;
    }

    /// <summary>
    /// A null list yields an empty condition list rather than a null one.
    /// </summary>
    private void SetupConditions(List<FollowupConditionData> conditionData, int currentDistance)
    {
        this.conditions = new List<FollowupConditionState>();

        if (conditionData == null)
        {
            return;
        }

        foreach (var data in conditionData)
        {
            this.conditions.Add(new FollowupConditionState(data, currentDistance));
        }
    }
}
