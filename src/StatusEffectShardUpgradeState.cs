/// <summary>
/// Status state that adds only its id to the base state's behavior.
/// </summary>
public sealed class StatusEffectShardUpgradeState : StatusEffectState
{
    public const string StatusId = "shard_upgrade";
}
