/*
 * When this relic is acquired, grants the relic set in the effect's parameters to the save, and
 * exposes that same relic for tooltips.
 */
using LansaLix;
using UnityEngine;


public sealed class RelicEffectAddRelic : RelicEffectBase, IRelicAcquireRelicEffect, IRelicGeneratingRelicEffect
{
	public void OnRelicAcquired(RelicEffectParams relicEffectParams)
	{
        // Without a save manager the grant is skipped silently.
        if (relicEffectParams.saveManager != null)
        {
            relicEffectParams.saveManager.AddRelic(_srcRelicEffectData.GetParamRelic());
        }
	}

    public RelicData GetGeneratedRelicDataForTooltip()
    {
        return _srcRelicEffectData.GetParamRelic();
    }
}
