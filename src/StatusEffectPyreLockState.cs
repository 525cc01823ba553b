/// <summary>
/// Status state that adds only its id to the base state's behavior.
/// </summary>
public sealed class StatusEffectPyreLockState : StatusEffectState
{
    public const string StatusId = "pyrelock";
}
