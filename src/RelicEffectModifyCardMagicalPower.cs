/// <summary>
/// Adds a flat bonus to heal and damage on spell cards only, scaled by the card's trait multiplier.
/// </summary>
public sealed class RelicEffectModifyCardMagicalPower : RelicEffectBase, ICardModifierRelicEffect, IRelicEffect
{
	private int powerModifier;

	public override void Initialize(RelicState relicState, RelicData srcRelicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, srcRelicData, relicEffectData);
		this.powerModifier = relicEffectData.GetParamInt();
	}

	public bool ApplyCardStateModifiers(CardState cardState, SaveManager saveManager, CardManager cardManager, RelicManager relicManager)
	{
		// Returning false tells the caller this card was left untouched.
		if (cardState.GetCardType() != CardType.Spell)
		{
			return false;
		}

		int modifier = powerModifier * cardState.GetMagicPowerMultiplierFromTraits();

		cardState.GetTemporaryCardStateModifiers().IncrementAdditionalHeal(modifier);
		cardState.GetTemporaryCardStateModifiers().IncrementAdditionalDamage(modifier);
		cardState.UpdateDamageText();
		cardState.UpdateCardBodyText(null);
		// The card manager can be null, in which case only the card state and its text are
		// updated.
		cardManager?.RefreshCardInHand(cardState, true);

		return true;
	}

	public bool GetTooltip(out string title, out string body)
	{
		title = "ModifyCard_MagicalPower_TooltipTitle".Localize();
		body = "ModifyCard_MagicalPower_TooltipBody".Localize();
		return true;
	}
}
