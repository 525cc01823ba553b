/// <summary>
/// Purge reward tied to crystals: once a card is chosen it calls PurchaseReward with the crystals
/// amount in the Crystals currency, and the deck screen parameters are the base ones unchanged.
/// </summary>
public class CrystalPurgeRewardData : PurgeRewardData
{
    protected override void PurgeTargetChosen(CardState chosenCard)
    {
        saveManager.PurchaseReward(this, crystals, MerchantData.Currency.Crystals);
    }

    protected override DeckScreen.Params GetDeckScreenParams(GrantParams grantParams)
    {
        return base.GetDeckScreenParams(grantParams);
    }
}
