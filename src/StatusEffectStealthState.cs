/// <summary>
/// Stealth status: the unit can be targeted outside combat but never in it.
/// </summary>
public sealed class StatusEffectStealthState : StatusEffectState
{
    public const string StatusId = "stealth";

    public override bool GetUnitIsTargetable(bool inCombat)
    {
        return !inCombat;
    }
}
