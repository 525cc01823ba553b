/*
 * Event named "BlessingPick" around an AnalyticsPropertiesBlessingPick; the constructor replaces
 * the default instance from the field initializer with the caller's object.
 */
using System;
using UnityEngine;
using LansaLix.Analytics;

[Serializable]
public class AnalyticsEventBlessingPick : AnalyticsEventBasePostHog
{
	public AnalyticsEventBlessingPick(AnalyticsPropertiesBlessingPick analyticsProperties)
	{
		properties = analyticsProperties;
		@event = "BlessingPick";
	}

	public override IAnalyticsProperties GetAnalyticsProperties()
	{
		return properties;
	}
	
	[UnityEngine.SerializeField]
	private AnalyticsPropertiesBlessingPick properties = new AnalyticsPropertiesBlessingPick();
}
