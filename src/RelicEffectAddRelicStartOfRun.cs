/*
 * At the start of a run, grants the relic set in the effect's parameters to the save, and exposes
 * that same relic for tooltips.
 */
using LansaLix;
using UnityEngine;


public sealed class RelicEffectAddRelicStartOfRun : RelicEffectBase, IStartOfRunRelicEffect, IRelicGeneratingRelicEffect
{
    public void ApplyEffect(RelicEffectParams relicEffectParams)
    {
        var paramRelic = _srcRelicEffectData.GetParamRelic();
        // A missing relic parameter makes this a no-op.
        if (paramRelic != null)
        {
            relicEffectParams.saveManager.AddRelic(paramRelic);
        }
    }

    public RelicData GetGeneratedRelicDataForTooltip()
    {
        return _srcRelicEffectData.GetParamRelic();
    }
}
