/// <summary>
/// Called with character parameters when a boss is defeated. It does not extend IRelicEffect.
/// </summary>
public interface IOnBossDefeatedRelicEffect
{
	void OnBossDefeated(CharacterRelicEffectParams characterParams);
}
