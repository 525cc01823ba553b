/// <summary>
/// Declares a relic effect that adds no members to RelicEffectBase.
/// </summary>
public sealed class RelicEffectUnlockTrialSins : RelicEffectBase {
}
