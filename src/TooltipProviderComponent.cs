/*
 * Holds the tooltip contents that a UI element offers, together with the side, pivot, enabled
 * state and a zero delay that whatever displays them reads. SetTooltip localizes its keys and then
 * replaces the list with a single entry. Disabling the component dispatches clearTooltipsSignal so
 * that listeners can hide what they show.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using LansaLix;

[RequireComponent(typeof(IGameUIComponent))]
public class TooltipProviderComponent : MonoBehaviour, ITooltipProvider
{
    [SerializeField][FormerlySerializedAs("tooltipSide")] private TooltipSide _tooltipSide;
    [SerializeField][Range(0f, 1f)] private float _tooltipSidePivot = 0.5f;
    protected List<TooltipContent> _tooltips = new List<TooltipContent>();
    public Signal clearTooltipsSignal { get; } = new Signal();

    public bool tooltipsEnabled => isActiveAndEnabled;
    public TooltipSide tooltipSide => _tooltipSide;
    public virtual List<TooltipContent> tooltips => _tooltips;
    public float tooltipSidePivot => _tooltipSidePivot;
    public float tooltipDelay => 0;

    public virtual void AddTooltip(TooltipContent tooltip)
    {
        // Empty contents are not stored.
        if (!tooltip.IsEmpty())
        {
            _tooltips.Add(tooltip);
        }
    }

    public void ClearTooltips()
    {
        _tooltips.Clear();
    }

    public void SetTooltipSide(TooltipSide side)
    {
        _tooltipSide = side;
    }

    public void SetTooltip(string titleKey, string bodyKey, TooltipDesigner.TooltipDesignType tooltipDesign = TooltipDesigner.TooltipDesignType.Default)
    {
        // Only non-empty keys are localized; null or empty values are passed on unchanged.
        if (!string.IsNullOrEmpty(titleKey))
        {
            titleKey = titleKey.Localize();
        }

        if (!string.IsNullOrEmpty(bodyKey))
        {
            bodyKey = bodyKey.Localize();
        }
        
        SetTooltipLocalized(titleKey, bodyKey, tooltipDesign);
    }

    public void SetTooltipLocalized(string title, string body, TooltipDesigner.TooltipDesignType tooltipDesign = TooltipDesigner.TooltipDesignType.Default)
    {
        // When both are empty it returns before clearing, so the previous tooltip stays.
        if (string.IsNullOrEmpty(title) && string.IsNullOrEmpty(body))
        {
            return;
        }

        ClearTooltips();
        AddTooltip(new TooltipContent(title, body, designType: tooltipDesign));
    }

    protected void OnDisable()
    {
        // Fires each time the component is disabled, even if no tooltip is currently shown.
        clearTooltipsSignal.Dispatch();
    }
}
