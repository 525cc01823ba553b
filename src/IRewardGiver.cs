/// <summary>
/// Gives a string ID for whatever is handing out a reward.
/// </summary>
public interface IRewardGiver
{
    string GetRewardGiverID();
}
