using System;
using UnityEngine;
using LansaLix.Analytics;

/// <summary>
/// Record for HealthPick, carrying the reward detail string along with the common run fields.
/// </summary>
[Serializable]
public class AnalyticsEventHealthPick : AnalyticsEventBasePostHog
{
	public AnalyticsEventHealthPick(AnalyticsPropertiesHealthPick analyticsProperties)
	{
		// The passed object is stored as is, replacing the default instance from the field
		// initializer.
		properties = analyticsProperties;
		@event = "HealthPick";
	}

	public override IAnalyticsProperties GetAnalyticsProperties()
	{
		return properties;
	}
	
	[UnityEngine.SerializeField]
	private AnalyticsPropertiesHealthPick properties = new AnalyticsPropertiesHealthPick();
}
