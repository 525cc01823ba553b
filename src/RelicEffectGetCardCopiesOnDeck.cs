/// <summary>
/// Balance effect that adds the relic's integer parameter to the extra copies given when a card is
/// added to the deck, read in Initialize.
/// </summary>
public sealed class RelicEffectGetCardCopiesOnDeck : RelicEffectBase, IBalanceEditingRelicEffect
{
    public MutableRules.Type Type { get { return MutableRules.Type.Additive; } }
    public MutableRules.Condition Condition { get { return MutableRules.Condition.AdditionalCardsWhenAddedToDeck; }}
    public float Value { get; private set; }

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
         
        Value = relicEffectData.GetParamInt();
    }
}
