/// <summary>
/// Marks the end-of-turn conserve-energy interface; no members.
/// </summary>
public sealed class RelicEffectConserveEnergyEndOfTurn : RelicEffectBase, IConserveEnergyEndOfTurnRelicEffect, IRelicEffect
{
}
