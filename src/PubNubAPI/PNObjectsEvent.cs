/*
 * Objects event kind: create, update, delete, or none.
 */
namespace PubNubAPI
{
    public enum PNObjectsEvent
    {
        PNObjectsEventCreate,
        PNObjectsEventUpdate,
        PNObjectsEventDelete,
        PNObjectsNoneEvent
    }
}
