/*
 * Event named "CardUpgrade" that serializes an AnalyticsPropertiesCardUpgrade; the caller's object
 * replaces the default one built by the field initializer.
 */
using System;
using UnityEngine;
using LansaLix.Analytics;

[Serializable]
public class AnalyticsEventCardUpgrade : AnalyticsEventBasePostHog
{
	public AnalyticsEventCardUpgrade(AnalyticsPropertiesCardUpgrade analyticsProperties)
	{
		properties = analyticsProperties;
		@event = "CardUpgrade";
	}

	public override IAnalyticsProperties GetAnalyticsProperties()
	{
		return properties;
	}
	
	[UnityEngine.SerializeField]
	private AnalyticsPropertiesCardUpgrade properties = new AnalyticsPropertiesCardUpgrade();
}
