/// <summary>
/// Relic effect that upgrades a card using the card-drawn parameters it receives.
/// </summary>
public interface IAddStartingUpgradeToCardDrafts : IRelicEffect
{
	void UpgradeCard(CardDrawnRelicEffectParams relicEffectParams);
}
