using System;
using UnityEngine;
using LansaLix.Analytics;

/// <summary>
/// Record for the GameBoot event; the event name is set in the constructor and carries no common
/// run fields.
/// </summary>
[Serializable]
public class AnalyticsEventGameBoot : AnalyticsEventBasePostHog
{
	public AnalyticsEventGameBoot(AnalyticsPropertiesGameBoot analyticsProperties)
	{
		// The passed object is stored as is, replacing the default instance created by the field
		// initializer.
		properties = analyticsProperties;
		@event = "GameBoot";
	}

	public override IAnalyticsProperties GetAnalyticsProperties()
	{
		return properties;
	}
	
	[UnityEngine.SerializeField]
	private AnalyticsPropertiesGameBoot properties = new AnalyticsPropertiesGameBoot();
}
