using LansaLix.Logging;

public class StatusEffectHealMultiplierState : StatusEffectState
{
    public const string StatusId = "heal multiplier";

    /// <summary>
    /// The heal is scaled by the configured param; 1 leaves heals unchanged.
    /// </summary>
    public int GetHealMultiplier()
    {
        return GetParamInt(); //not immune just a multiplier
    }
}
