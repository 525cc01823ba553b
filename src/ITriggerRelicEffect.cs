/*
 * Reports a relic's character trigger and whether to hide its trigger tooltip.
 */
using UnityEngine;

public interface ITriggerRelicEffect
{
    CharacterTriggerData.Trigger GetTrigger();
    bool HideTriggerTooltip();
}
