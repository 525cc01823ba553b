/// <summary>
/// Returns a base tooltip key for a card effect state.
/// </summary>
public interface ICardEffectStatuslessTooltip
{
	string GetTooltipBaseKey(CardEffectState cardEffectState);
}
