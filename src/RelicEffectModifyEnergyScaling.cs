/*
 * At turn start, before the draw, grants energy based on the save's count of cards of a configured
 * type, divided by unitsPerEnergy. The bool parameter picks rounding down over rounding up.
 * GetEnergyModification reports the same computed value.
 */
using System.Collections;
using UnityEngine;

public sealed class RelicEffectModifyEnergyScaling : RelicEffectBase, IStartOfPlayerTurnBeforeDrawRelicEffect, ITurnTimingRelicEffect, IRelicEffect, IModifyEnergyPerTurnRelicEffect
{
	private int unitsPerEnergy;
	private bool roundDown;
	private CardType cardType;
	
	public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, relicData, relicEffectData);
		this.unitsPerEnergy = relicEffectData.GetParamInt();
		this.roundDown = relicEffectData.GetParamBool();
		this.cardType = relicEffectData.GetParamCardType();
	}

	public bool TestEffect(RelicEffectParams relicEffectParams)
	{
		// A computed amount of zero fails the test, so nothing is applied or notified through this
		// path.
		return relicEffectParams.playerManager != null && this.GetAdditionalEnergyAmount(relicEffectParams) != 0;
	}

	public IEnumerator ApplyEffect(RelicEffectParams relicEffectParams)
	{
		if (relicEffectParams.playerManager != null)
		{

			// The amount is recomputed here rather than reused from the test, so it reflects the
			// card count at apply time.
			int amount = this.GetAdditionalEnergyAmount(relicEffectParams);
			if (amount > 0)
			{
				relicEffectParams.playerManager.AddEnergy(amount);
			}
			else
			{
                relicEffectParams.playerManager.RemoveEnergy(Mathf.Abs(amount));
			}
		}

		base.NotifyRelicTriggered(relicEffectParams.relicManager);
        yield break;
	}
	
	private int GetAdditionalEnergyAmount(RelicEffectParams relicEffectParams)
	{
		if (this.roundDown)
		{
			// For example, 7 cards at 3 per energy gives 2.33, which rounds down to 2.
			return Mathf.FloorToInt((float)relicEffectParams.saveManager.GetCardCount(this.cardType) / (float)this.unitsPerEnergy);
		}

		// The same 7 cards at 3 per energy round up to 3.
		return Mathf.CeilToInt((float)relicEffectParams.saveManager.GetCardCount(this.cardType) / (float)this.unitsPerEnergy);
	}

	public int GetEnergyModification(RelicEffectParams relicEffectParams)
	{
		return GetAdditionalEnergyAmount(relicEffectParams);
	}
}
