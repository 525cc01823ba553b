/*
 * Event named "CovenantUnlock" that serializes an AnalyticsPropertiesCovenantUnlock; the caller's
 * object replaces the default instance created by the field initializer.
 */
using System;
using UnityEngine;
using LansaLix.Analytics;

[Serializable]
public class AnalyticsEventCovenantUnlock : AnalyticsEventBasePostHog
{
	public AnalyticsEventCovenantUnlock(AnalyticsPropertiesCovenantUnlock analyticsProperties)
	{
		properties = analyticsProperties;
		@event = "CovenantUnlock";
	}

	public override IAnalyticsProperties GetAnalyticsProperties()
	{
		return properties;
	}
	
	[UnityEngine.SerializeField]
	private AnalyticsPropertiesCovenantUnlock properties = new AnalyticsPropertiesCovenantUnlock();
}
