/// <summary>
/// Relic that changes damage taken and is tied to a merchant currency.
/// </summary>
public interface ITowerDamageTakenModifiedRelicEffect : IRelicEffect
{
    MerchantData.Currency Currency { get; }
    // Previous Damage is the damage to be modified for merchant's purposes.
    // This will include damage shielded and damage taken.
    // Total damage dealt (target's current health taken) should be determined
    // by the target's current shield and health and not this number.
    int ApplyModifiedDamage(int previousDamage, RelicEffectParams relicEffectParams);
}
