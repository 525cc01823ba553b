/*
 * Holds a Unity-serialized array of challenge data and hands it out whole, as its first entry, or
 * filtered to entries whose category text matches an enum value.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public sealed class ChallengeDataArray
{
    public ChallengeData firstChallengeData
    {
        get => shareCodeRuns.IsNullOrEmpty() == false ? shareCodeRuns[0] : null;
    }

    [SerializeField] private ChallengeData[] shareCodeRuns;

    public ChallengeData[] GetChallengeDatas()
    {
        return shareCodeRuns;
    }

    public List<ChallengeData> GetChallengeDatas(ChallengeData.Category category)
    {
        List<ChallengeData> result = new List<ChallengeData>();
        foreach(ChallengeData data in shareCodeRuns)
        {
            // Entries with no category are skipped, and both sides are lowercased, so a category
            // text "DAILY" matches an enum member named Daily.
            if (!string.IsNullOrEmpty(data.GetCategory()) && data.GetCategory().ToLower() == category.ToString().ToLower())
                result.Add(data);
        }
        return result;
    }
}
