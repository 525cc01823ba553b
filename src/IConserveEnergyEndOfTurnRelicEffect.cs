/// <summary>
/// While an effect of this kind has its conditions met, unspent energy carries over to the next
/// turn instead of being lost. RelicManager checks it through AreConditionsTrue.
/// </summary>
public interface IConserveEnergyEndOfTurnRelicEffect : IRelicEffect
{
}
