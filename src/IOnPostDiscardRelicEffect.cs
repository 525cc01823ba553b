/// <summary>
/// Post-discard relic effect with a bool test and a synchronous handler that returns no coroutine.
/// </summary>
public interface IOnPostDiscardRelicEffect : IRelicEffect
{
	bool TestOnCardDiscarded(CardPostDiscardRelicEffectParams relicEffectParams);

	void OnCardDiscarded(CardPostDiscardRelicEffectParams relicEffectParams);
}
