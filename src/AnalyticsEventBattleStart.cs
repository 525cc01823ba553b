/*
 * Event named "BattleStart" wrapping an AnalyticsPropertiesBattle; the constructor replaces the
 * field's default instance with whatever object the caller passes.
 */
using System;
using UnityEngine;
using LansaLix.Analytics;

[Serializable]
public class AnalyticsEventBattleStart : AnalyticsEventBasePostHog
{
	public AnalyticsEventBattleStart(AnalyticsPropertiesBattle analyticsProperties)
	{
		properties = analyticsProperties;
		@event = "BattleStart";
	}

	public override IAnalyticsProperties GetAnalyticsProperties()
	{
		return properties;
	}
	
	[UnityEngine.SerializeField]
	private AnalyticsPropertiesBattle properties = new AnalyticsPropertiesBattle();
}
