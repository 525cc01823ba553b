/*
 * Mirror of the ascend variant for the PostDescension trigger. A character that has finished
 * descending and is not destroyed takes damage equal to the absolute value of the integer
 * parameter. The damage goes through CombatManager with this relic recorded as the source and the
 * effect's applied VFX played at the target.
 */
using System.Collections;
using UnityEngine;

public sealed class RelicEffectDamageEnemyOnDescend : RelicEffectBase, ICharacterActionRelicEffect, IRelicEffect
{
	public override bool CanShowNotifications
	{
		get
		{
			return false;
		}
	}

	public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, relicData, relicEffectData);
		this._damageAmount = relicEffectData.GetParamInt();
	}

	public bool TestCharacterTriggerEffect(CharacterTriggerRelicEffectParams relicEffectParams)
	{
	    bool isPostDescension = relicEffectParams.trigger == CharacterTriggerData.Trigger.PostDescension;
	    CharacterState characterState = relicEffectParams.characterState;
	    // Both conditions must hold: the trigger is PostDescension and the character is still
	    // present.
	    return isPostDescension && !characterState.IsDestroyed;
	}

	public IEnumerator ApplyCharacterTriggerEffect(CharacterTriggerRelicEffectParams relicEffectParams)
	{
	    base.NotifyRelicTriggered(relicEffectParams.relicManager, relicEffectParams.characterState);
	    // Mathf.Abs means a parameter of -4 still deals 4 damage.
	    yield return relicEffectParams.combatManager.ApplyDamageToTarget(Mathf.Abs(this._damageAmount), relicEffectParams.characterState, new CombatManager.ApplyDamageToTargetParameters
	        {
	            relicState = this._srcRelicState,
	            vfxAtLoc = this._srcRelicEffectData.GetAppliedVfx(),
	            showDamageVfx = true
	        });
	}

	private int _damageAmount;
}
