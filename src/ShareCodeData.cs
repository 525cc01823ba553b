/// <summary>
/// Fills a save record that marks a run as shared, storing its starting conditions, id and player
/// identity.
/// </summary>
public sealed class ShareCodeData : BaseSaveData
{
    public void Initialize(string analyticsPlayerId, string analyticsPlayerFriendlyName, string id, StartingConditions startingConditions)
    {
        this.runType = RunType.Share.ToString();
        this.startingConditions = startingConditions;
        this.id = id;
        SetPlayerIdentity(analyticsPlayerId, analyticsPlayerFriendlyName);
    }
}
