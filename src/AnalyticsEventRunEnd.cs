using System;
using UnityEngine;
using LansaLix.Analytics;

/// <summary>
/// Record for RunEnd, carrying the final run state, the Deck list and the Blessings list.
/// </summary>
[Serializable]
public class AnalyticsEventRunEnd : AnalyticsEventBasePostHog
{
	public AnalyticsEventRunEnd(AnalyticsPropertiesRunEnd analyticsProperties)
	{
		// The passed object is stored as is, replacing the default instance from the field
		// initializer.
		properties = analyticsProperties;
		@event = "RunEnd";
	}

	public override IAnalyticsProperties GetAnalyticsProperties()
	{
		return properties;
	}
	
	[UnityEngine.SerializeField]
	private AnalyticsPropertiesRunEnd properties = new AnalyticsPropertiesRunEnd();
}
