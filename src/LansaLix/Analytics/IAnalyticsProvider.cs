/*
 * Contract for an analytics backend that is initialized with an event factory, tracks named events
 * with properties, holds super properties, and is updated and shut down.
 */
namespace LansaLix.Analytics
{
    public interface IAnalyticsProvider
    {
        void Init(IAnalyticsEventFactory analyticsEventFactory);
        void Shutdown();

        void SetSuperProperties(AnalyticsProps properties);
        AnalyticsProps GetSuperProperties();

        void Track(string eventName, AnalyticsProps properties);

        void Update();
    }
}
