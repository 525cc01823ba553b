/// <summary>
/// Relic effect that reports a number of copies and a card upgrade data.
/// </summary>
public interface ICardDuplicatorRelicEffect : IRelicEffect
{
	int NumberOfCopies();

	CardUpgradeData GetCardUpgradeData();
}
