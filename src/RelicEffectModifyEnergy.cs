/*
 * At turn start, before the draw, adds or removes a fixed amount of energy. GetEnergyModification
 * reports the same amount.
 */
using System.Collections;
using UnityEngine;

public sealed class RelicEffectModifyEnergy : RelicEffectBase, IStartOfPlayerTurnBeforeDrawRelicEffect, ITurnTimingRelicEffect, IRelicEffect, IModifyEnergyPerTurnRelicEffect
{
	private int energyChange;

	public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, relicData, relicEffectData);
		this.energyChange = relicEffectData.GetParamInt();
	}

	public bool TestEffect(RelicEffectParams relicEffectParams)
	{
		// Fails without a player manager or when the change is zero.
		return relicEffectParams.playerManager != null && this.energyChange != 0;
	}

	public IEnumerator ApplyEffect(RelicEffectParams relicEffectParams)
	{
		if (relicEffectParams.playerManager != null)
		{
			if (this.energyChange > 0)
			{
				relicEffectParams.playerManager.AddEnergy(this.energyChange);
			}
			else
			{
                // A negative change is removed as a positive amount, so -2 becomes
                // RemoveEnergy(2).
                relicEffectParams.playerManager.RemoveEnergy(Mathf.Abs(this.energyChange));
			}
		}

		// The trigger notification runs even if no player manager was present.
		base.NotifyRelicTriggered(relicEffectParams.relicManager);
        yield break;
	}

	public int GetEnergyModification(RelicEffectParams relicEffectParams)
	{
		return energyChange;
	}
}
