/// <summary>
/// Marks a mutator effect that turns off pact shards for the run.
/// </summary>
public interface IDisableShardsRelicEffect : IRelicEffect
{
}
