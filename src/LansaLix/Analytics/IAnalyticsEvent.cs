/*
 * Describes one analytics event as a name plus its property set.
 */
namespace LansaLix.Analytics
{
    public interface IAnalyticsEvent
    {
        string GetEventName();

        IAnalyticsProperties GetAnalyticsProperties();
    }
}
