/*
 * Doubles the stacks of status effects this card gives, never going below 0, so 3 stacks become 6.
 * Applied source stacks are returned floored at 0. When tip tooltips are enabled, a general
 * status-effect tooltip is added.
 */
using LansaLix;
using UnityEngine;

public sealed class CardTraitJuice : CardTraitState
{
	public override int OnStatusEffectApplied(CharacterState affectedCharacter, CardState thisCard, CardManager cardManager, RelicManager relicManager, string statusId, int sourceStacks = 0)
	{
		return Mathf.Max(sourceStacks, 0);
	}

	public override int GetModifiedStatusEffectStacks(StatusEffectStackData statusEffectStackData)
	{
		return Mathf.Max(statusEffectStackData.count * 2, 0);
	}

	public override string GetCardText()
	{
		return LocalizeTraitKey("CardTraitJuice_CardText");
	}

	public override void CreateAdditionalTooltips(TooltipContainer tooltipContainer)
	{
		if (PreferencesManager.Instance.TipTooltipsEnabled)
		{
			string data = "StatusEffect_TooltipText".Localize();
			tooltipContainer.InstantiateTooltip("StatusEffect_TooltipTitle")?.Set(null, data);
		}
	}
}
