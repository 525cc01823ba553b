/*
 * Serializable holder for the user id and game version written by AnalyticsEventBasePostHog's
 * setters.
 */
using System;
using UnityEngine;
using LansaLix.Analytics;

[Serializable]
public class AnalyticsPropertiesBasePostHog : IAnalyticsProperties
{
	public string distinct_id;

	public string GameVersion;
}
