// Stand-in for the Discord RPC plugin (DiscordRpc): no Discord client is reached. Initialize,
// UpdatePresence and Shutdown are recorded (see the Recorded* members); with no Discord connection
// RunCallbacks has no events to deliver, so the registered handlers are never called.
using System;

public class DiscordRpc
{
    public delegate void ReadyCallback(ref DiscordUser connectedUser);
    public delegate void DisconnectedCallback(int errorCode, string message);
    public delegate void ErrorCallback(int errorCode, string message);
    public delegate void JoinCallback(string secret);
    public delegate void SpectateCallback(string secret);
    public delegate void RequestCallback(ref DiscordUser request);

    public struct EventHandlers
    {
        public ReadyCallback readyCallback;
        public DisconnectedCallback disconnectedCallback;
        public ErrorCallback errorCallback;
        public JoinCallback joinCallback;
        public SpectateCallback spectateCallback;
        public RequestCallback requestCallback;
    }

    [Serializable]
    public struct DiscordUser
    {
        public string userId;
        public string username;
        public string discriminator;
        public string avatar;
    }

    [Serializable]
    public class RichPresence
    {
        public string state;
        public string details;
        public long startTimestamp;
        public long endTimestamp;
        public string largeImageKey;
        public string largeImageText;
        public string smallImageKey;
        public string smallImageText;

        public RichPresence Clone()
        {
            return (RichPresence)MemberwiseClone();
        }
    }

    /// <summary>The application ID given to the last Initialize, or null after Shutdown.</summary>
    public static string RecordedApplicationId { get; private set; }

    public static bool IsInitialized { get; private set; }

    /// <summary>A copy of the presence last sent while initialized.</summary>
    public static RichPresence RecordedPresence { get; private set; }

    public static int RecordedPresenceUpdates { get; private set; }

    private static EventHandlers _handlers;

    public static void Initialize(string applicationId, ref EventHandlers handlers, bool autoRegister, string optionalSteamId)
    {
        RecordedApplicationId = applicationId;
        _handlers = handlers;
        IsInitialized = true;
    }

    public static void UpdatePresence(RichPresence presence)
    {
        if (!IsInitialized)
        {
            return;
        }
        RecordedPresence = presence?.Clone();
        RecordedPresenceUpdates++;
    }

    public static void RunCallbacks()
    {
        // No Discord client: nothing arrives to hand to _handlers.
    }

    public static void Shutdown()
    {
        IsInitialized = false;
        RecordedApplicationId = null;
        _handlers = default(EventHandlers);
    }
}
