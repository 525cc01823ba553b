/*
 * PostHog analytics event, configured through setters for the API key, event name, super
 * properties and distinct user ID.
 */
using LansaLix.Analytics;

public interface IAnalyticsEventPostHog : IAnalyticsEvent
{
	void SetApiKey(string apiKey);

	void SetEventName(string eventName);

	void SetSuperProperties(AnalyticsProps superProperties);

	void SetDistinctId(string userId);
}
