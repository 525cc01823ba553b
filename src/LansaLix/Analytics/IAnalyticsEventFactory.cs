/*
 * Builds an analytics event object from an event name and properties.
 */
namespace LansaLix.Analytics
{
    public interface IAnalyticsEventFactory
    {
        IAnalyticsEvent Generate(string eventName, AnalyticsProps properties);
    }
}
