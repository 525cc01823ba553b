/// <summary>
/// A discard hook that runs whether or not the effect's conditions hold; RelicManager skips the
/// AreConditionsTrue check for it.
/// </summary>
public interface IOnDiscardNoConditionsRelicEffect : IOnDiscardRelicEffect
{
}
