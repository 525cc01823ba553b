/// <summary>
/// Adds only a status id; every behavior is inherited from StatusEffectState.
/// </summary>
public sealed class StatusEffectStygianBlessingState : StatusEffectState
{
    public const string StatusId = "stygian_blessing";
}
