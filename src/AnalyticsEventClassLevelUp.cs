/*
 * Event named "ClassLevelUp" that serializes an AnalyticsPropertiesClassLevelUp; the constructor
 * overwrites the default instance with the caller's object.
 */
using System;
using UnityEngine;
using LansaLix.Analytics;

[Serializable]
public class AnalyticsEventClassLevelUp : AnalyticsEventBasePostHog
{
	public AnalyticsEventClassLevelUp(AnalyticsPropertiesClassLevelUp analyticsProperties)
	{
		properties = analyticsProperties;
		@event = "ClassLevelUp";
	}

	public override IAnalyticsProperties GetAnalyticsProperties()
	{
		return properties;
	}
	
	[UnityEngine.SerializeField]
	private AnalyticsPropertiesClassLevelUp properties = new AnalyticsPropertiesClassLevelUp();
}
