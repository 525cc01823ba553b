/// <summary>
/// Returns a tip tooltip key for a card effect state.
/// </summary>
public interface ICardEffectTipTooltip
{
	string GetTipTooltipKey(CardEffectState cardEffectState);
}
