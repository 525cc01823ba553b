/*
 * Event named "BlessingPactPick" that serializes an AnalyticsPropertiesBlessingPactPick; the
 * passed object overwrites the default one created by the field initializer.
 */
using System;
using UnityEngine;
using LansaLix.Analytics;

[Serializable]
public class AnalyticsEventBlessingPactPick : AnalyticsEventBasePostHog
{
	public AnalyticsEventBlessingPactPick(AnalyticsPropertiesBlessingPactPick analyticsProperties)
	{
		properties = analyticsProperties;
		@event = "BlessingPactPick";
	}

	public override IAnalyticsProperties GetAnalyticsProperties()
	{
		return properties;
	}
	
	[UnityEngine.SerializeField]
	private AnalyticsPropertiesBlessingPactPick properties = new AnalyticsPropertiesBlessingPactPick();
}
