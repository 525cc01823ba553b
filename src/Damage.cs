/// <summary>
/// Lists damage kinds and decides which kinds may set off attack-related status triggers.
/// </summary>
public static class Damage
{
    public enum Type
    {
        Default,
        Spikes,
        Poison,
        TowerHeart,
        DirectAttack,
        Splash,
        Trample,
        CorruptPoison
    }
    
    public static bool CheckTypeTriggersOnAttackedStatuses(Damage.Type damageType)
    {
        // Only Poison and Spikes skip on-attacked statuses; every other kind, including TowerHeart
        // and CorruptPoison, triggers them.
        return damageType != Damage.Type.Poison && damageType != Damage.Type.Spikes;
    }
      
    public static bool CheckTypeCompatibleWithOnAttackingTrigger(Damage.Type damageType)
    {
        // This is an allow-list, so Poison, Spikes, TowerHeart, CorruptPoison and any kind added
        // later return false until listed here.
        switch (damageType)
        {
            case Damage.Type.Default:
            case Damage.Type.DirectAttack:
            case Damage.Type.Splash:
            case Damage.Type.Trample:
                return true;
        }
        return false;
    }
}
