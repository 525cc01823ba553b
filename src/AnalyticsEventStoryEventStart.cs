using System;
using UnityEngine;
using LansaLix.Analytics;

/// <summary>
/// Record for StoryEventStart, carrying the story event name along with the common run fields.
/// </summary>
[Serializable]
public class AnalyticsEventStoryEventStart : AnalyticsEventBasePostHog
{
	public AnalyticsEventStoryEventStart(AnalyticsPropertiesStoryEventStart analyticsProperties)
	{
		// The passed object is stored as is, replacing the default instance from the field
		// initializer.
		properties = analyticsProperties;
		@event = "StoryEventStart";
	}

	public override IAnalyticsProperties GetAnalyticsProperties()
	{
		return properties;
	}
	
	[UnityEngine.SerializeField]
	private AnalyticsPropertiesStoryEventStart properties = new AnalyticsPropertiesStoryEventStart();
}
