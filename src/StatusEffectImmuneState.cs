/// <summary>
/// Declares the status effect with id immune, which adds no behaviour of its own.
/// </summary>
public sealed class StatusEffectImmuneState : StatusEffectState
{
    public const string StatusId = "immune";
}
