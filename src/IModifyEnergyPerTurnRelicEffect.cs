/// <summary>
/// Relic effect returning an int energy change from relic parameters.
/// </summary>
public interface IModifyEnergyPerTurnRelicEffect : IRelicEffect
{
	int GetEnergyModification(RelicEffectParams relicEffectParams);
}
