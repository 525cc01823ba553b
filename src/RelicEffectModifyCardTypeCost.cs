/// <summary>
/// Adds costModifier to the temporary cost of every card of the configured type. Champion cards are
/// only affected when the modifier is negative, so they can get cheaper but never dearer. The
/// method returns whether the cost was changed, and GetTooltip offers no tooltip, returning false
/// with empty strings.
/// </summary>
public sealed class RelicEffectModifyCardTypeCost : RelicEffectBase, ICardModifierRelicEffect, IRelicEffect
{
	private CardType cardType;
	private int costModifier;

	public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, relicData, relicEffectData);
		this.cardType = relicEffectData.GetParamCardType();
		this.costModifier = relicEffectData.GetParamInt();
	}

	public bool ApplyCardStateModifiers(CardState cardState, SaveManager saveManager, CardManager cardManager, RelicManager relicManager)
	{
		bool applied = false;
		if (cardState.GetCardType() == this.cardType && (!cardState.IsChampionCard() || this.costModifier < 0))
		{
			cardState.GetTemporaryCardStateModifiers().IncrementAdditionalCost(this.costModifier);
			applied = true;
		}
		return applied;
	}

	public bool GetTooltip(out string title, out string body)
	{
		title = string.Empty;
		body = string.Empty;
		return false;
	}
}
