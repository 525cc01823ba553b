/*
 * Event named "ClassUnlock" wrapping an AnalyticsPropertiesClassUnlock; the field's default
 * instance is replaced by the constructor argument, whatever it is.
 */
using System;
using UnityEngine;
using LansaLix.Analytics;

[Serializable]
public class AnalyticsEventClassUnlock : AnalyticsEventBasePostHog
{
	public AnalyticsEventClassUnlock(AnalyticsPropertiesClassUnlock analyticsProperties)
	{
		properties = analyticsProperties;
		@event = "ClassUnlock";
	}

	public override IAnalyticsProperties GetAnalyticsProperties()
	{
		return properties;
	}
	
	[UnityEngine.SerializeField]
	private AnalyticsPropertiesClassUnlock properties = new AnalyticsPropertiesClassUnlock();
}
