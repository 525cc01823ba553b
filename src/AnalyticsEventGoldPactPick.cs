using System;
using UnityEngine;
using LansaLix.Analytics;

/// <summary>
/// Record for GoldPactPick, carrying the amount and the obtained crystals, both required by the
/// factory.
/// </summary>
[Serializable]
public class AnalyticsEventGoldPactPick : AnalyticsEventBasePostHog
{
	public AnalyticsEventGoldPactPick(AnalyticsPropertiesGoldPactPick analyticsProperties)
	{
		// The passed object is stored as is, replacing the default instance from the field
		// initializer.
		properties = analyticsProperties;
		@event = "GoldPactPick";
	}

	public override IAnalyticsProperties GetAnalyticsProperties()
	{
		return properties;
	}
	
	[UnityEngine.SerializeField]
	private AnalyticsPropertiesGoldPactPick properties = new AnalyticsPropertiesGoldPactPick();
}
