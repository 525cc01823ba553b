/// <summary>
/// Empty effect type that only adds the shard-disabling marker interface.
/// </summary>
public sealed class RelicEffectDisableShards : RelicEffectBase, IDisableShardsRelicEffect
{
    
}
