using UnityEngine;

/// <summary>
/// Simple class of data for serialization to track a status effect + stacks.
/// </summary>
[System.Serializable]
public class StatusEffectStackData
{
    [SerializeField]
    public string statusId;

    [SerializeField]
    public int count = 1;

    public override string ToString()
    {
        return string.Format("{0} {1}", statusId, count);
    }

    /// <summary>
    /// Returns a new instance so edits to the copy never touch this one.
    /// </summary>
    public StatusEffectStackData Copy()
    {
        return new StatusEffectStackData
        {
            statusId = statusId,
            count = count
        };
    }

    /// <summary>
    /// Equals if they're the same reference or if their statusIds and counts are equal. Null-aware.
    /// </summary>
    public static bool Equals(StatusEffectStackData a, StatusEffectStackData b)
    {
        // Reference equality also covers both being null.
        if (a == b)
        {
            return true;
        }

        if (a == null || b == null)
        {
            return false;
        }

        return a.statusId == b.statusId && a.count == b.count;
    }
}
