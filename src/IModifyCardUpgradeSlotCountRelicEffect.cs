/// <summary>
/// Relic effect giving an int slot change and the card type it covers.
/// </summary>
public interface IModifyCardUpgradeSlotCountRelicEffect : IRelicEffect
{
	int Value { get; }

	CardType CardType { get; }
}
