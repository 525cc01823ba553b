/*
 * Which kind of object an objects event concerns: user, space, membership, or none.
 */
namespace PubNubAPI
{
    public enum PNObjectsEventType
    {
        PNObjectsUserEvent,
        PNObjectsSpaceEvent,
        PNObjectsMembershipEvent,
        PNObjectsNoneEvent
    }
}
