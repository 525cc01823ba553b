/// <summary>
/// Shared relic parameters plus the MerchantGoodState that a merchant effect concerns.
/// </summary>
public sealed class MerchantRelicEffectParams : RelicEffectParams
{
	public MerchantGoodState merchantGoodState;

	public MerchantRelicEffectParams(RelicEffectParams relicParams)
		: base(relicParams)
	{
	}
}
