/// <summary>
/// Relic effect applied synchronously, with no test method.
/// </summary>
public interface IEndOfBattleRelicEffect : IRelicEffect
{
	void ApplyEffect(RelicEffectParams relicEffectParams);
}
