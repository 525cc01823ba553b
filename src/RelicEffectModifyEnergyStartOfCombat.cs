/*
 * At the start of combat, adds or removes a fixed amount of energy once. A zero value logs an
 * error and makes TestEffect fail.
 */
using System.Collections;
using UnityEngine;

public sealed class RelicEffectModifyEnergyStartOfCombat : RelicEffectBase, IStartOfCombatRelicEffect, IRelicEffect
{
	private int energyChange;

	public override void Initialize(RelicState relicState, RelicData srcRelicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, srcRelicData, relicEffectData);
		this.energyChange = relicEffectData.GetParamInt();
		if (this.energyChange == 0)
		{
			LansaLix.Logging.Log.Error(LansaLix.Logging.LogGroups.Gameplay, "Energy change from relic effect should be a non-zero value.");
		}
	}

	public bool TestEffect(RelicEffectParams relicEffectParams)
	{
		return this.energyChange != 0;
	}

	public IEnumerator ApplyEffect(RelicEffectParams relicEffectParams)
	{
		// The check is repeated so that a zero value does nothing even if ApplyEffect is called
		// directly.
		if (this.energyChange != 0)
		{
			if (this.energyChange > 0)
			{
				relicEffectParams.playerManager.AddEnergy(this.energyChange);
			}
			else
			{
				// A negative change is removed as a positive amount, so -3 becomes
				// RemoveEnergy(3). No trigger notification is sent here.
				relicEffectParams.playerManager.RemoveEnergy(Mathf.Abs(this.energyChange));
			}
		}

		yield break;
	}
}
