using System;
using UnityEngine;
using LansaLix.Analytics;

/// <summary>
/// Record for PurgeCard, carrying the purged card name along with the common run fields.
/// </summary>
[Serializable]
public class AnalyticsEventPurgeCard : AnalyticsEventBasePostHog
{
	public AnalyticsEventPurgeCard(AnalyticsPropertiesPurgeCard analyticsProperties)
	{
		// The passed object is stored as is, replacing the default instance from the field
		// initializer.
		properties = analyticsProperties;
		@event = "PurgeCard";
	}

	public override IAnalyticsProperties GetAnalyticsProperties()
	{
		return properties;
	}
	
	[UnityEngine.SerializeField]
	private AnalyticsPropertiesPurgeCard properties = new AnalyticsPropertiesPurgeCard();
}
