/*
 * Supplies a generated RelicData for tooltips; it does not extend IRelicEffect.
 */
using UnityEngine;

public interface IRelicGeneratingRelicEffect
{
    RelicData GetGeneratedRelicDataForTooltip();
}
