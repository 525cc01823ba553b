/*
 * Event named "BattleEnd" that serializes an AnalyticsPropertiesBattleEnd; the constructor swaps
 * the field's default instance for the caller's object, even a null one.
 */
using System;
using UnityEngine;
using LansaLix.Analytics;

[Serializable]
public class AnalyticsEventBattleEnd : AnalyticsEventBasePostHog
{
	public AnalyticsEventBattleEnd(AnalyticsPropertiesBattleEnd analyticsProperties)
	{
		properties = analyticsProperties;
		@event = "BattleEnd";
	}

	public override IAnalyticsProperties GetAnalyticsProperties()
	{
		return properties;
	}
	
	[UnityEngine.SerializeField]
	private AnalyticsPropertiesBattleEnd properties = new AnalyticsPropertiesBattleEnd();
}
