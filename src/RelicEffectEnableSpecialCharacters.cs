/// <summary>
/// Relic effect that, during Initialize, reads a special character type from its effect data and
/// exposes it as a read-only property.
/// </summary>
public sealed class RelicEffectEnableSpecialCharacters : RelicEffectBase {
    public SpecialCharacterType SpecialCharacterType { get; private set; }

    //---- Setup
    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData) {
        base.Initialize(relicState, relicData, relicEffectData);
        this.SpecialCharacterType = relicEffectData.GetParamSpecialCharacterType();
    }
}
