/*
 * Event named "CardDuplication" that serializes an AnalyticsPropertiesCardDuplication; the field's
 * default instance is replaced by the constructor argument, null included.
 */
using System;
using UnityEngine;
using LansaLix.Analytics;

[Serializable]
public class AnalyticsEventCardDuplication : AnalyticsEventBasePostHog
{
	public AnalyticsEventCardDuplication(AnalyticsPropertiesCardDuplication analyticsProperties)
	{
		properties = analyticsProperties;
		@event = "CardDuplication";
	}

	public override IAnalyticsProperties GetAnalyticsProperties()
	{
		return properties;
	}
	
	[UnityEngine.SerializeField]
	private AnalyticsPropertiesCardDuplication properties = new AnalyticsPropertiesCardDuplication();
}
