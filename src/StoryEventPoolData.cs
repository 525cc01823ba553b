/*
 * Acts as a map node that offers one story event from an authored pool. SetUnclaimedStoryEvents
 * narrows the pool to events the save does not yet hold. The save ties a chosen event to a
 * distance and index, and CanBeTriggered, HasBeenVisited and TriggerNode read that placement back.
 * Triggering opens the story screen, queues follow-up events, marks the event seen and saves.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using LansaLix;
using LansaLix.Logging;

[Serializable]
[CreateAssetMenu(fileName = "StoryEventPoolData", menuName = "Hades/StoryEventPoolData", order = 2108)]
public sealed class StoryEventPoolData : MapNodeData
{
    [Space]
    [Header("Story Event Pool Data")]
    [SerializeField]
    [Malee.Reorderable]
    private StoryEventDataList storyEvents = new StoryEventDataList();

    [Serializable]
    class StoryEventDataList : Malee.ReorderableArray<StoryEventData> { }

    public int GetNumStories()
    {
         return storyEvents.Count;
    }

    public StoryEventData GetStory(int index)
    {
        return storyEvents[index];
    }

    /// <summary>
    /// Works on a copy, so the authored pool is never changed.
    /// </summary>
    public List<StoryEventData> SetUnclaimedStoryEvents(SaveManager saveManager)
    {
        List<StoryEventData> unclaimedStoryEvents = new List<StoryEventData>(storyEvents);

        // Walks backwards so that RemoveAt does not shift entries that have not been checked yet.
        for (int i = unclaimedStoryEvents.Count - 1; i >= 0; i--)
        {
            // A fresh state carries only the event's data ID, and StoryEventState equality
            // compares IDs alone. This lets it stand in for the saved state in the lookup.
            StoryEventState eventState = new StoryEventState(unclaimedStoryEvents[i]);

            StoryEventState _;
            if (saveManager.HasStoryEvent(eventState, out _))
            {
                // Removing from the list here will prevent calls to "GetNumStories" from including claimed story events.
                unclaimedStoryEvents.RemoveAt(i);
            }
        }

        return unclaimedStoryEvents;
    }

    /// <summary>
    /// True only when the save holds an event for this distance and index and that event is not yet
    /// claimed.
    /// </summary>
    public override bool CanBeTriggered(RewardState.Location location, SaveManager saveManager)
    {
        if (saveManager.HasStoryEventAtDistance(location.Distance, location.Index))
        {
            StoryEventState storyEventState = saveManager.GetStoryEventAtDistance(location.Distance, location.Index);

            return storyEventState != null && storyEventState.Claimed == false;
        }

        return false;
    }

    /// <summary>
    /// The inverse of CanBeTriggered. A location with no stored event, or a claimed one, therefore
    /// counts as visited.
    /// </summary>
    public override bool HasBeenVisited(RewardState.Location location, SaveManager saveManager)
    {
        return !CanBeTriggered(location, saveManager);
    }

    public override void TriggerNode(RewardState.Location location, SaveManager saveManager, ScreenManager screenManager, Action callback = null)
    {
        base.TriggerNode(location, saveManager, screenManager, callback);

        // Looks up by the save's current distance rather than location.Distance. The two must
        // agree for the right event to be found.
        StoryEventState selectedEventState = saveManager.GetStoryEventAtDistance(saveManager.GetCurrentDistance(), location.Index);
        if (selectedEventState == null || selectedEventState.Claimed)
        {
            // With nothing to show, the callback runs here immediately.
            callback?.Invoke();
            return;
        }

        Log.Verbose(LogGroups.Gameplay, "Triggering map story event " + location.Index);

        // These steps run only once the screen is shown. Follow-ups are queued and the event
        // marked seen before the save is written, so the save records both.
        screenManager.ShowScreen(ScreenName.StoryEvent, (screen =>
        {
            (screen as StoryEventScreen).SetupStory(selectedEventState.StoryEventData);
            saveManager.QueueFollowupEvents(selectedEventState.StoryEventData);
            selectedEventState.MarkSeen();
            saveManager.Save(true);
        }));
    }
}
