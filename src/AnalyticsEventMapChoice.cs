using System;
using UnityEngine;
using LansaLix.Analytics;

/// <summary>
/// Record for MapChoice, carrying the chosen path and up to four rewards per side.
/// </summary>
[Serializable]
public class AnalyticsEventMapChoice : AnalyticsEventBasePostHog
{
	public AnalyticsEventMapChoice(AnalyticsPropertiesMapChoice analyticsProperties)
	{
		// The passed object is stored as is, replacing the default instance from the field
		// initializer.
		properties = analyticsProperties;
		@event = "MapChoice";
	}

	public override IAnalyticsProperties GetAnalyticsProperties()
	{
		return properties;
	}
	
	[UnityEngine.SerializeField]
	private AnalyticsPropertiesMapChoice properties = new AnalyticsPropertiesMapChoice();
}
