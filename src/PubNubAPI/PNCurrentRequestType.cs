namespace PubNubAPI
{
    /// <summary>
    /// This is currently not used in the SDK but this enum can be used to find current request type of subscribe event.
    /// </summary>
    public enum PNCurrentRequestType
    {
        /// <summary>
        /// Kind of request currently in flight.
        /// </summary>
        Heartbeat,
        PresenceHeartbeat,
        Subscribe,
        NonSubscribe
    }
}
