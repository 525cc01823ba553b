/// <summary>
/// Marks a relic effect that deals with exhausting cards, so its tooltips explain the exhaust
/// keyword.
/// </summary>
public interface IExhaustRelicEffect : IRelicEffect
{
}
