/// <summary>
/// Relic effect that modifies a card state using the given managers and supplies a tooltip title
/// and body.
/// </summary>
public interface ICardModifierRelicEffect : IRelicEffect
{
	bool ApplyCardStateModifiers(CardState cardState, SaveManager saveManager, CardManager cardManager, RelicManager relicManager);

	bool GetTooltip(out string title, out string body);
}
