/*
 * Kinds of message action event: added, removed, or none.
 */
namespace PubNubAPI
{
    public enum PNMessageActionsEvent
    {
        PNMessageActionsEventAdded,
        PNMessageActionsEventRemoved,
        PNMessageActionsNoneEvent
    }
}
