using System;
using UnityEngine;
using LansaLix.Analytics;

/// <summary>
/// Record for RunStart, carrying the common fields plus the Covenants and Mutators lists.
/// </summary>
[Serializable]
public class AnalyticsEventRunStart : AnalyticsEventBasePostHog
{
	public AnalyticsEventRunStart(AnalyticsPropertiesRunStart analyticsProperties)
	{
		// The passed object is stored as is, replacing the default instance from the field
		// initializer.
		properties = analyticsProperties;
		@event = "RunStart";
	}

	public override IAnalyticsProperties GetAnalyticsProperties()
	{
		return properties;
	}
	
	[UnityEngine.SerializeField]
	private AnalyticsPropertiesRunStart properties = new AnalyticsPropertiesRunStart();
}
