/// <summary>
/// Status effect with id "ambush" that adds nothing beyond StatusEffectState.
/// </summary>
public sealed class StatusEffectAmbushState : StatusEffectState
{
    public const string StatusId = "ambush";

}
