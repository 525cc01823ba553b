/*
 * Serializable save record for one story event. It stores the event's data ID and the map slot
 * (distance, branch, index) where the event is placed. On load the ID is resolved back to the data
 * asset. Equality and hashing use only the ID, so two states for the same event match wherever
 * they are placed.
 */
using System;
using UnityEngine;

[Serializable]
public sealed class StoryEventState : EventState, IFromFileLoadable, IDataID
{
    /// <summary>
    /// Marks distance and index as unplaced.
    /// </summary>
    public const int INACTIVE = -1;

    [SerializeField]
    private string storyEventDataId;
    [SerializeField]
    private int activeDistance;
    [SerializeField]
    private int activeBranch;
    [SerializeField]
    private int activeIndex;

    public string GetID()
    {
        return storyEventDataId;
    }

    public int GetBranch()
    {
        return activeBranch;
    }

    public StoryEventData StoryEventData { get; private set; }

    /// <summary>
    /// The event counts as active only at its stored distance, and only when it has been given a
    /// real index.
    /// </summary>
    public bool IsActive(int distance)
    {
        return distance == activeDistance && activeIndex != INACTIVE;
    }

    /// <summary>
    /// A new state starts unseen and unplaced until SetActiveIndex is called.
    /// </summary>
    public StoryEventState(StoryEventData storyEventData)
    {
        StoryEventData = storyEventData;
        storyEventDataId = StoryEventData.GetID();
        MarkUnseen();
        activeDistance = INACTIVE;
        activeIndex = INACTIVE;
    }

    /// <summary>
    /// Returns false, leaving StoryEventData unset, when no asset with the stored ID exists.
    /// </summary>
    public bool LoadFromFile(AllGameData allGameData, SaveManager saveManager)
    {
        StoryEventData storyEvent = allGameData.FindStoryEventData(storyEventDataId);
        if (storyEvent == null)
        {
            return false;
        }
        
        StoryEventData = storyEvent;
        return true;
    }

    public void SetActiveIndex(int distance, int branch, int index)
    {
        activeDistance = distance;
        activeBranch = branch;
        activeIndex = index;
    }

    public override bool Equals(object obj)
    {
        if(obj is StoryEventState eventState)
        {
            return GetID() == eventState.GetID();
        }

        return false;
    }

    /// <summary>
    /// Hashes the same ID that Equals compares, which keeps hash-based collections consistent with
    /// equality.
    /// </summary>
    public override int GetHashCode()
    {
        return storyEventDataId != null ? storyEventDataId.GetHashCode() : 0;
    }
}
