/*
 * Event named "CardPick" wrapping an AnalyticsPropertiesCardPick; the constructor replaces the
 * field's default instance with the caller's object.
 */
using System;
using UnityEngine;
using LansaLix.Analytics;

[Serializable]
public class AnalyticsEventCardPick : AnalyticsEventBasePostHog
{
	public AnalyticsEventCardPick(AnalyticsPropertiesCardPick analyticsProperties)
	{
		properties = analyticsProperties;
		@event = "CardPick";
	}

	public override IAnalyticsProperties GetAnalyticsProperties()
	{
		return properties;
	}
	
	[UnityEngine.SerializeField]
	private AnalyticsPropertiesCardPick properties = new AnalyticsPropertiesCardPick();
}
