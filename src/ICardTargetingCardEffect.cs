/// <summary>
/// Card effect that reports how many cards it targets, using the card, the effect state and
/// statistics.
/// </summary>
public interface ICardTargetingCardEffect
{
	int GetNumCardTargets(CardState cardState, CardEffectState cardEffectState, CardStatistics cardStatistics);
}
