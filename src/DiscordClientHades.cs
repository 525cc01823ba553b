using UnityEngine;
using LansaLix;
using LansaLix.Logging;

/// <summary>
/// Wraps the Discord RPC calls. The owner calls OnEnable once, OnUpdate every frame, and OnDisable
/// at teardown.
/// </summary>
public sealed class DiscordClientHades
{
    public string ApplicationId
    {
        get => "YOUR_DISCORD_APPLICATION_ID";
    }
    
    private DiscordRpc.EventHandlers eventHandlers;
    private DiscordRpc.RichPresence richPresence;

    public void OnEnable()
    {
        eventHandlers = new DiscordRpc.EventHandlers();
        eventHandlers.readyCallback += OnDiscordReady;
        eventHandlers.readyCallback += OnDiscordReady;
        eventHandlers.disconnectedCallback += OnDiscordDisconnected;
        eventHandlers.errorCallback += OnDiscordError;
        eventHandlers.joinCallback += OnDiscordJoin;
        eventHandlers.spectateCallback += OnDiscordSpectate;
        eventHandlers.requestCallback += OnDiscordRequest;

        // A single RichPresence is reused. UpdatePresence overwrites all five of its fields before
        // every send.
        richPresence = new DiscordRpc.RichPresence();
        Log.Verbose(LogGroups.Network, "Spinning Discord service up.");
        // The handlers registered above are invoked only from RunCallbacks, which OnUpdate drives.
        DiscordRpc.Initialize(ApplicationId, ref eventHandlers, true, string.Empty);
    }

    public void OnDisable()
    {
        Log.Debug(LogGroups.Network, "Shutting Discord service down.");
        DiscordRpc.Shutdown();
    }

    public void OnUpdate()
    {
        // Must run every frame. Without it, none of the ready, error, disconnect, join, spectate
        // or request handlers fire.
        DiscordRpc.RunCallbacks();
    }

    public void UpdatePresence(RichPresenceManager.RichPresenceData data)
    {
        // A currentLevel of -1 means no level and shows "mainimage". A currentLevel of 3 gives
        // "map3".
        richPresence.largeImageKey = data.currentLevel != -1 ? $"map{data.currentLevel}" : "mainimage";
        // An identifier of "warrior" gives "class_warrior". The key is built even when the
        // identifier is empty.
        richPresence.smallImageKey = "class_" + data.mainClassIdentifier;
        richPresence.state = data.stateDescription;
        richPresence.details = data.detailsDescription;
        richPresence.startTimestamp = data.startTimestamp;

        DiscordRpc.UpdatePresence(richPresence);
        // Only the two text fields are logged, not the image keys or timestamp.
        Log.Verbose(LogGroups.RichPresence, $"Setting Discord Rich Presence to: {data.stateDescription}, {data.detailsDescription}");
    }


#region DISCORD_CALLBACKS
    
    /// <summary>
    /// Called when the DiscordRpc has sucessfully found an existing Discord client 
    /// </summary>
    /// <param name="connectedUser">The connected user</param>
    private void OnDiscordReady(ref DiscordRpc.DiscordUser connectedUser)
    {
        Log.Debug(LogGroups.Network, $"{connectedUser.username} <{connectedUser.userId}> has connected!");
    }

    /// <summary>
    /// Called when the DiscordRpc client has been disconnected from Discord
    /// </summary>
    /// <param name="errorCode">The error code</param>
    /// <param name="message">The message is human readable</param>
    private void OnDiscordDisconnected(int errorCode, string message)
    {
        Log.Error(LogGroups.Network, $"ERROR {errorCode}: {message}");
    }

    /// <summary>
    /// Called when the DiscordRpc client has encountered an error
    /// </summary>
    /// <param name="errorCode">The error code</param>
    /// <param name="message">The human readable error message</param>
    private void OnDiscordError(int errorCode, string message)
    {
        Log.Error(LogGroups.Network, $"ERROR {errorCode}: {message}");
    }

    /// <summary>
    /// Called when the DiscordRpc client has received a join event
    /// </summary>
    /// <param name="secret">The secret passed when creating the party</param>
    private void OnDiscordJoin(string secret)
    {
        Log.Debug(LogGroups.Network, "User has attempted to join playing game.");
    }

    /// <summary>
    /// Called when the DiscordRpc client has received a spectate event
    /// </summary>
    /// <param name="secret">The spectation secret</param>
    private void OnDiscordSpectate(string secret)
    {
        Log.Debug(LogGroups.Network, "User has attempted to spectate game.");
    }

    /// <summary>
    /// Called when the DiscordRpc client has received a join request
    /// </summary>
    /// <param name="request">The DiscordRpc user</param>
    private void OnDiscordRequest(ref DiscordRpc.DiscordUser request)
    {
        Log.Debug(LogGroups.Network, "User has attempted to join current game.");
    }

#endregion DISCORD_CALLBACKS
}
