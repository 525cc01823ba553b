/*
 * Returns the tooltip provider component assigned to this object in the inspector.
 */
using UnityEngine;

public class TooltipProviderReference : MonoBehaviour
{
    [SerializeField] private TooltipProviderComponent tooltipComponent;

    public TooltipProviderComponent GetTooltipProvider()
    {
        return tooltipComponent;
    }
}
