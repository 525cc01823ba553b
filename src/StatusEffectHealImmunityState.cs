using LansaLix.Logging;

public class StatusEffectHealImmunityState : StatusEffectState
{
    public const string StatusId = "heal immunity";

    /// <summary>
    /// A multiplier of 0 wipes out any heal the caller scales by it.
    /// </summary>
    public int GetHealMultiplier()
    {
        return 0; //immune sets heal mult to 0
    }
}
