/*
 * Merges the tooltips of a list of localized tooltip providers into this provider's own list. Null
 * entries and this object are skipped, and so are entries inactive in the hierarchy when
 * hideTooltipsFromInactiveObjects is set. Each source is refreshed before its tooltips are copied.
 */
using System.Collections.Generic;
using UnityEngine;

public class CombinedTooltipsProvider : TooltipProviderComponent
{
    [SerializeField] private List<LocalizedTooltipProvider> tooltipsToCombine;
    [SerializeField] private bool hideTooltipsFromInactiveObjects;
    
    private void Start()
    {
        RefreshTooltips();
    }
    
    private void RefreshTooltips()
    {
        ClearTooltips();
        
        foreach (LocalizedTooltipProvider tooltip in tooltipsToCombine)
        {
            if (tooltip != null && tooltip != this)
            {
                // With hideTooltipsFromInactiveObjects off, inactive sources are included as well.
                if (tooltip.gameObject.activeInHierarchy || !hideTooltipsFromInactiveObjects)
                {
                    tooltip.RefreshTooltip();
                    foreach (TooltipContent content in tooltip.tooltips)
                    {
                        AddTooltip(content);
                    }
                }
            }
        }
    }

    public override List<TooltipContent> tooltips
    {
        get
        {
            // With hiding on, the list is rebuilt on every read so that activation changes since
            // Start are reflected; otherwise the snapshot taken in Start is returned.
            if (hideTooltipsFromInactiveObjects)
                RefreshTooltips();

            return _tooltips;
        }
    }
}
