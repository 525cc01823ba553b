/// <summary>
/// Handles a special discard from its relic parameters. It does not extend IRelicEffect.
/// </summary>
public interface IDiscardModifierRelicEffect
{
	void HandleSpecialDiscard(DiscardModifierRelicEffectParams relicEffectParams);
}
