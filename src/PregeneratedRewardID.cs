/*
 * Identifies a pregenerated reward by its giver ID plus a location built from distance, branch and
 * index, with value equality so it can serve as a set or dictionary key.
 */
using System;

[Serializable]
public sealed class PregeneratedRewardID
{
    public string rewardGiverID;
    public RewardState.Location location;

    public PregeneratedRewardID(string relicRewardGiverID, RewardState.Location location)
    {
        rewardGiverID = relicRewardGiverID;
        // Stores the result of location.Copy() rather than the caller's instance.
        this.location = location.Copy();
    }

    public PregeneratedRewardID(IRewardGiver giver, int distance, int branch, int index) : this(giver.GetRewardGiverID(), 
        new RewardState.Location(distance, branch, index))
    {
    }

    public override bool Equals(object obj)
    {
        return obj is PregeneratedRewardID other && rewardGiverID == other.rewardGiverID && location.Equals(other.location);
    }

    public override int GetHashCode()
    {
        int hash = -724666421;
        // A null giver ID contributes 0; both fields feed the hash, matching Equals.
        hash = hash * -1521134295 + (rewardGiverID != null ? rewardGiverID.GetHashCode() : 0);
        hash = hash * -1521134295 + location.GetHashCode();
        return hash;
    }

    public override string ToString()
    {
        return $"{rewardGiverID}.{location}";
    }
}
