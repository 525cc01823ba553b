/*
 * Message types the PubNub client distinguishes: subscribe, signal, objects, message actions.
 */
namespace PubNubAPI
{
    public enum PNMessageTypes
    {
        Subscribe,
        Signal,
        Objects,
        MessageActions,
    }
}
