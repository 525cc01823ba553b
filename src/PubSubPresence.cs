using UnityEngine;

/// <summary>
/// One player's run state as sent on the presence feed.
/// </summary>
public sealed class PubSubPresence : IStreamSafeDataGetter
{
    public const int VICTORY_INDEX = 99;

    private string playerFriendlyName;

    public enum PresenceEvent
    {
        None,
        Leave,
        BattleStart,
        BattleEnd,
        GameOver,
        MapChoice
    }

    public string PlayerId { get; set; }

    /// <summary>
    /// PubSub unique channel id; uses original network matchmaking/lobby id.
    /// </summary>
    public string RunId { get; set; }

    public PresenceEvent Event { get; set; }

    public int TrainHP { get; set; }

    public int MaxTrainHP { get; set; }

    public int Score { get; set; }

    /// <summary>
    /// Last battle index, victory is <see cref="VICTORY_INDEX"/>.
    /// </summary>
    public int BattleIndex { get; set; } = -1;

    public int CurrentBranch { get; set; }

    public bool IsCurrentPlayer { get; set; }

    // used to determine if we should update the current battle index, only non-combat abandon has the distance set.
    public bool IsAbandonNonCombat { get; set; }

    public bool IsVictorious { get; set; }

    public void SetPlayerFriendlyName(string playerFriendlyName)
    {
        this.playerFriendlyName = playerFriendlyName;
    }

    /// <summary>
    /// In streamer mode other players get a name derived from PlayerId. The current player always
    /// gets the friendly name, which stays null until SetPlayerFriendlyName is called.
    /// </summary>
    public string GetPlayerName(bool isStreamerMode = false)
    {
        if (isStreamerMode && !IsCurrentPlayer)
        {
            return StreamSafeIdUtility.GetStreamSafeName(PlayerId);
        }

        return playerFriendlyName;
    }

    public Color GetPlayerColor()
    {
        return StreamSafeIdUtility.GetColor(PlayerId);
    }
}
