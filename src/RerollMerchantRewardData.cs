/// <summary>
/// Targeted reward that rerolls the merchant's goods and is grantable only when the save allows a
/// reroll. It works only from a merchant source with the merchant screen available; otherwise it
/// logs an error and returns without invoking either callback. After the callbacks it refreshes the
/// goods.
/// </summary>
public sealed class RerollMerchantRewardData : GrantableRewardData
{
	public override InteractionType interactionType => InteractionType.Targeted;

	public override bool CanBeGranted(SaveManager saveManager)
	{
		return saveManager.CanRerollItems();
	}

	public override void GrantReward(GrantParams grantParams)
	{
		var merchantScreen = grantParams.screenManager?.GetScreen(ScreenName.Merchant);

		if (grantParams.source == Source.Merchant && merchantScreen != null)
		{
			(merchantScreen as MerchantScreen).RerollItems();
		}
		else
		{
			LansaLix.Logging.Log.Error(LansaLix.Logging.LogGroups.Gameplay, "Unsupported usage of RerollMerchantRewardData. See implementation within GrantReward");
			return;
		}
		
		grantParams.rewardGrantedCallback?.Invoke(new GrantResult());
		grantParams.interactionCompleteCallback?.Invoke();

		(merchantScreen as MerchantScreen).RefreshGoods();
	}
}
