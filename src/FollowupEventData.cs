/*
 * Authored description of a follow-up story event: the event itself, whether it may appear after a
 * victory, and the condition descriptions that FollowupEventState turns into per-run state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class FollowupEventData
{
    [SerializeField]
    private StoryEventData followupEvent;
    public StoryEventData StoryEventData => this.followupEvent;
    
    [SerializeField]
    private bool canShowAfterVictory;
    public bool CanShowAfterVictory => this.canShowAfterVictory;

    [SerializeField]
    private List<FollowupConditionData> conditions;
    public List<FollowupConditionData> Conditions => this.conditions;
}
