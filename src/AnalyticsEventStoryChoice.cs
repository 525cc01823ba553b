using System;
using UnityEngine;
using LansaLix.Analytics;

/// <summary>
/// Record for StoryChoice, carrying the story event name and the text of the chosen option.
/// </summary>
[Serializable]
public class AnalyticsEventStoryChoice : AnalyticsEventBasePostHog
{
	public AnalyticsEventStoryChoice(AnalyticsPropertiesStoryChoice analyticsProperties)
	{
		// The passed object is stored as is, replacing the default instance from the field
		// initializer.
		properties = analyticsProperties;
		@event = "StoryChoice";
	}

	public override IAnalyticsProperties GetAnalyticsProperties()
	{
		return properties;
	}
	
	[UnityEngine.SerializeField]
	private AnalyticsPropertiesStoryChoice properties = new AnalyticsPropertiesStoryChoice();
}
