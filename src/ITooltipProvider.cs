/*
 * Read-only tooltip settings: enabled state, side, pivot, delay, the content list and a clearing
 * signal.
 */
using UnityEngine;
using System.Collections.Generic;
using LansaLix;

public interface ITooltipProvider
{
    bool tooltipsEnabled { get; }
    TooltipSide tooltipSide { get; }
    List<TooltipContent> tooltips { get; }
    Signal clearTooltipsSignal { get; }
    float tooltipSidePivot { get; }
    float tooltipDelay { get; }
}
