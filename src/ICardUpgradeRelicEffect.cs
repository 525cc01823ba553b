/// <summary>
/// Marks a relic effect that upgrades cards. It adds no hooks of its own.
/// </summary>
public interface ICardUpgradeRelicEffect : IRelicEffect
{
}
