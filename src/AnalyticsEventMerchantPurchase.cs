using System;
using UnityEngine;
using LansaLix.Analytics;

/// <summary>
/// Record for MerchantPurchase; some of its fields stay at their default when the factory finds no
/// value.
/// </summary>
[Serializable]
public class AnalyticsEventMerchantPurchase : AnalyticsEventBasePostHog
{
	public AnalyticsEventMerchantPurchase(AnalyticsPropertiesMerchantPurchase analyticsProperties)
	{
		// The passed object is stored as is, replacing the default instance from the field
		// initializer.
		properties = analyticsProperties;
		@event = "MerchantPurchase";
	}

	public override IAnalyticsProperties GetAnalyticsProperties()
	{
		return properties;
	}
	
	[UnityEngine.SerializeField]
	private AnalyticsPropertiesMerchantPurchase properties = new AnalyticsPropertiesMerchantPurchase();
}
