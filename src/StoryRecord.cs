/*
 * Counts how often each story has been shown, both in the current run and over all runs. Records
 * are keyed by StoryId and created on first show. ResetRun clears only the per-run counts, so
 * totals persist.
 */
using System;
using LansaLix;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class StoryRecord
{
    [SerializeField]
    private List<EventRecordData> _storySeenCount = new List<EventRecordData>();

    public void ShowEvent(StoryEventData storyData)
    {
        // Matches on StoryId rather than the asset's data ID.
        EventRecordData record = _storySeenCount.Find(s => s.StoryID == storyData.StoryId);

        if (record == null)
        {
            // Created on first show. Both counters then rise together, so after two shows, a reset
            // and one more show, the per-run count is 1 and the total is 3.
            record = new EventRecordData(storyData);
            _storySeenCount.Add(record);
        }

        record.StoryShown();
    }

    /// <summary>
    /// A story never shown has no record and reports 0.
    /// </summary>
    public int GetTotalTimesSeen(StoryEventData eventData)
    {
        EventRecordData record = _storySeenCount.Find(s => s.StoryID == eventData.StoryId);

        if (record == null)
            return 0;

        return record.TotalTimesSeen;
    }

    public void ResetRun()
    {
        foreach (EventRecordData record in _storySeenCount)
        {
            record.ResetRun();
        }
    }
}

[Serializable]
public class EventRecordData
{
    [SerializeField]
    private string _id;
    [SerializeField]
    private int _timesSeenPerRun;
    [SerializeField]
    private int _timesSeenTotal;

    public string StoryID => _id;
    public int TimesSeenPerRun => _timesSeenPerRun;
    public int TotalTimesSeen => _timesSeenTotal;

    public EventRecordData(StoryEventData storyData)
    {
        _id = storyData.StoryId;
        _timesSeenPerRun = 0;
        _timesSeenTotal = 0;
    }

    public void StoryShown()
    {
        _timesSeenPerRun++;
        _timesSeenTotal++;
    }

    public void ResetRun()
    {
        _timesSeenPerRun = 0;
    }
}
