/*
 * Event named "ChampionUpgrade" around an AnalyticsPropertiesChampionUpgrade; the constructor
 * swaps the field's default instance for the object passed in, even null.
 */
using System;
using UnityEngine;
using LansaLix.Analytics;

[Serializable]
public class AnalyticsEventChampionUpgrade : AnalyticsEventBasePostHog
{
	public AnalyticsEventChampionUpgrade(AnalyticsPropertiesChampionUpgrade analyticsProperties)
	{
		properties = analyticsProperties;
		@event = "ChampionUpgrade";
	}

	public override IAnalyticsProperties GetAnalyticsProperties()
	{
		return properties;
	}
	
	[UnityEngine.SerializeField]
	private AnalyticsPropertiesChampionUpgrade properties = new AnalyticsPropertiesChampionUpgrade();
}
