/*
 * Heartbeat notification levels and log verbosity, both int-backed and starting at zero.
 */
namespace PubNubAPI
{
    public enum PNHeartbeatNotificationOption :int
    {
        None,
        Failures,
        All
    }

    public enum PNLogVerbosity :int
    {
        NONE,
        BODY
    }
}
