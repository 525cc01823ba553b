using System;
using UnityEngine;
using LansaLix.Analytics;

/// <summary>
/// Record for SynthesisPurgeCard, carrying the purged card name; it is separate from PurgeCard, so
/// the two event types stay distinct.
/// </summary>
[Serializable]
public class AnalyticsEventSynthesisPurgeCard : AnalyticsEventBasePostHog
{
	public AnalyticsEventSynthesisPurgeCard(AnalyticsPropertiesSynthesisPurgeCard analyticsProperties)
	{
		// The passed object is stored as is, replacing the default instance from the field
		// initializer.
		properties = analyticsProperties;
		@event = "SynthesisPurgeCard";
	}

	public override IAnalyticsProperties GetAnalyticsProperties()
	{
		return properties;
	}
	
	[UnityEngine.SerializeField]
	private AnalyticsPropertiesSynthesisPurgeCard properties = new AnalyticsPropertiesSynthesisPurgeCard();
}
