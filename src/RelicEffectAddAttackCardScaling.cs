/*
 * Relic effect that raises a card's damage by a fixed amount for each deck card of a configured
 * type, with both values read from effect parameters in Initialize.
 */
using LansaLix;
using UnityEngine;

public sealed class RelicEffectAddAttackCardScaling : RelicEffectBase, ICardModifierRelicEffect, IRelicEffect
{
	public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, relicData, relicEffectData);
		this.cardType = relicEffectData.GetParamCardType();
		this.statIncrease = relicEffectData.GetParamInt();
	}

	public bool ApplyCardStateModifiers(CardState cardState, SaveManager saveManager, CardManager cardManager, RelicManager relicManager)
	{
		// Example: 4 cards of the type in the save and a stat increase of 3 give 12 extra damage.
		int additionalDamage = saveManager.GetCardCount(this.cardType) * this.statIncrease;
		cardState.GetTemporaryCardStateModifiers().IncrementAdditionalDamage(additionalDamage);
		// The tooltip title and body come from the effect data, not from GetTooltip, which reports
		// no tooltip.
		cardState.GetTemporaryCardStateModifiers().AddAdditionalStatTooltip(this._srcRelicEffectData.GetTooltipTitle(), this._srcRelicEffectData.GetTooltipBody());
		cardState.UpdateDamageText();
		cardState.UpdateCardBodyText(null);
		if (cardManager != null)
		{
			cardManager.RefreshCardInHand(cardState, true);
		}
		// Always reports the modifier as applied; the hand view is refreshed only when a card
		// manager is given.
		return true;
	}

	public bool GetTooltip(out string title, out string body)
	{
		
		title = string.Empty;
		body = string.Empty;
		return false;
	}

	private int statIncrease;

	private CardType cardType;
}
