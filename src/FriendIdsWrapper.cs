/*
 * Wraps an array of friend ids for serialization, using an empty array when none is given.
 */
using System;

[Serializable]
public sealed class FriendIdsWrapper
{
    [UnityEngine.SerializeField]
    private string[] friendIds;

    public string[] FriendIds => friendIds;
    
    public FriendIdsWrapper(string[] ids = null) => friendIds = ids ?? new string[0];
}
