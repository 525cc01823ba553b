/*
 * Multiplies card damage by the float parameter, once, when the target has any of the configured
 * statuses, and floors the result: 5 damage times 1.5 gives 7. With no statuses configured it logs
 * a warning and leaves the damage unchanged. Damage that has no source card is also left
 * unchanged.
 */
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

public sealed class CardTraitMultiplyDamageStatusEffectState : CardTraitState
{
	public override int OnApplyingDamage(ApplyingDamageParameters damageParams)
	{
		StatusEffectStackData[] paramStatusEffects = GetParamStatusEffects();
		int damage = damageParams.damage;
		float paramFloat = GetParamFloat();
		CharacterState targetCharacter = damageParams.targetCharacter;
		CardState damageSourceCard = damageParams.damageSourceCard;
		if (paramStatusEffects.Length == 0)
		{
			Log.Warning(LogGroups.Gameplay, "CardTraitMultiplyDamageStatusEffectState does not have any status effects for card -" + GetCard().GetTitle());
		}
		if (damageSourceCard != null)
		{
			for (int i = 0; i < paramStatusEffects.Length; i++)
			{
				if (targetCharacter.HasStatusEffect(paramStatusEffects[i].statusId))
				{
					damage = Mathf.FloorToInt((float)damage * paramFloat);
					break;
				}
			}
		}
		return damage;
	}

	public override bool HasMultiWordDesc()
	{
		return true;
	}
}
