/*
 * Reconnection strategy choice: none, linear, or exponential.
 */
namespace PubNubAPI
{
    public enum PNReconnectionPolicy
    {
        NONE,
        LINEAR,
        EXPONENTIAL
    }
}
