/*
 * A spell power boost that scales with deck makeup. The bonus is the save's count of cards of the
 * configured type times unitPerPower, and each spell then multiplies it by its own trait
 * multiplier. The result is added to both heal and damage. Non-spell cards are left untouched and
 * return false.
 */
using UnityEngine;

public sealed class RelicEffectModifyCardMagicalPowerScaling : RelicEffectBase, ICardModifierRelicEffect, IRelicEffect
{
	private int unitPerPower;
	private CardType cardType;

	public override void Initialize(RelicState relicState, RelicData srcRelicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, srcRelicData, relicEffectData);
		this.unitPerPower = relicEffectData.GetParamInt();
		this.cardType = relicEffectData.GetParamCardType();
	}

	public bool ApplyCardStateModifiers(CardState cardState, SaveManager saveManager, CardManager cardManager, RelicManager relicManager)
	{
		if (cardState.GetCardType() != CardType.Spell)
		{
			return false;
		}

		// GetPowerModifier is called once for heal and again for damage, and both calls read the
		// same card count.
		cardState.GetTemporaryCardStateModifiers().IncrementAdditionalHeal(GetPowerModifier(saveManager) * cardState.GetMagicPowerMultiplierFromTraits());
		cardState.GetTemporaryCardStateModifiers().IncrementAdditionalDamage(GetPowerModifier(saveManager) * cardState.GetMagicPowerMultiplierFromTraits());
		cardState.UpdateDamageText();
		cardState.UpdateCardBodyText(null);
		cardManager?.RefreshCardInHand(cardState, true);

		return true;
	}

	public bool GetTooltip(out string title, out string body)
	{
		title = "ModifyCard_MagicalPower_TooltipTitle".Localize();
		body = "ModifyCard_MagicalPower_TooltipBody".Localize();
		return true;
	}

	private int GetPowerModifier(SaveManager saveManager)
	{
		// For example, 5 cards of the type with unitPerPower 2 gives 10. The product is already
		// whole, so FloorToInt only converts it back to an int.
		return Mathf.FloorToInt((saveManager.GetCardCount(cardType) * unitPerPower));
	}
}
