/*
 * Base for serializable analytics events. It holds the api_key and event name as public fields. It
 * writes a user id and the GameVersion super property into the subclass's properties object, but
 * only when that object is an AnalyticsPropertiesBasePostHog; otherwise both setters do nothing.
 */
using System;
using UnityEngine;
using LansaLix.Analytics;

[Serializable]
public abstract class AnalyticsEventBasePostHog : IAnalyticsEventPostHog, IAnalyticsEvent
{
	public string api_key;

	public string @event;

	public abstract IAnalyticsProperties GetAnalyticsProperties();

	public void SetDistinctId(string userId)
	{
		if(GetAnalyticsProperties() is AnalyticsPropertiesBasePostHog analytics)
			analytics.distinct_id = userId;
	}

	public void SetSuperProperties(AnalyticsProps superProperties)
	{
		// A null from GetAnalyticsProperties makes the 'as' cast yield null, so the guard below
		// also covers that case.
		IAnalyticsProperties analyticsProperties = this.GetAnalyticsProperties();
		AnalyticsPropertiesBasePostHog analyticsPropertiesBase = analyticsProperties as AnalyticsPropertiesBasePostHog;
		if (analyticsPropertiesBase != null)
		{
			superProperties["GameVersion"].AsString(out analyticsPropertiesBase.GameVersion);
		}
	}

	public void SetApiKey(string apiKey)
	{
		api_key = apiKey;
	}

	public void SetEventName(string eventName)
	{
		@event = eventName;
	}

	public string GetEventName()
	{
		return @event;
	}
}
