/*
 * Shows the tooltips of one UI element next to that element. ShowTooltipsForProvider accepts only
 * providers that are Components with a RectTransform. It moves the clear-signal subscription to
 * the new provider and restores the pivot saved in Awake. It then shows the tooltips at once, or
 * after the provider's delay through a DOTween delayed call. UpdateLayoutAndPosition picks a side,
 * sets the pivot so the tooltips extend away from the element, and places the container on that
 * edge across canvas render modes before the base layout runs.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using LansaLix;
using LansaLix.Logging;

public sealed class UIElementTooltipContainer : TooltipContainer
{
    public ITooltipProvider tooltipProvider { get; private set; }
    public UIElementTooltipManager.ForcedDuration duration { get; private set; }

    RectTransform cachedTriggeredUiRectTransform;
    Vector2 cachedContainerRectTransformPivot;
    /// <summary>
    /// Killed on each new selection and on destroy, so only the latest selection's delay can fire.
    /// </summary>
    Tween showTooltipDelayTween;

    protected override void Awake()
    {
        base.Awake();

        cachedContainerRectTransformPivot = tooltipsContainerRectTransform.pivot;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        showTooltipDelayTween?.Kill();
    }

    /// <summary>
    /// duration is assigned after SetSelectedElement because that call resets it to None; in the
    /// other order a forced duration would be lost.
    /// </summary>
    public void ShowTooltipsForProvider(ITooltipProvider provider, UIElementTooltipManager.ForcedDuration duration)
    {
        if (provider is Component component && component.transform is RectTransform rectTransform)
        {
            SetSelectedElement(provider, rectTransform);
            this.duration = duration;
        }
        else
        {
            Log.Warning(LogGroups.UI, $"Can't show tooltips for {provider} because it doesn't have a RectTransform.");
        }
    }

    void SetSelectedElement(ITooltipProvider element, RectTransform rectTransform)
    {
        // Unsubscribing from the old provider first keeps its clear signal from clearing tooltips
        // that now belong to another element.
        tooltipProvider?.clearTooltipsSignal?.RemoveListener(ClearTooltipUIs);

        tooltipProvider = element;
        tooltipProvider.clearTooltipsSignal?.AddListener(ClearTooltipUIs);

        cachedTriggeredUiRectTransform = rectTransform;

        //Set sides for multi container and single containers to reset after positioning.
        tooltipsContainerRectTransform.pivot = cachedContainerRectTransformPivot;

        duration = UIElementTooltipManager.ForcedDuration.None;

        showTooltipDelayTween?.Kill();
        if (element.tooltipDelay > 0)
        {
            showTooltipDelayTween = DOVirtual.DelayedCall(element.tooltipDelay, ShowTooltipsForCurrentProvider);
        }
        else
        {
            ShowTooltipsForCurrentProvider();
        }
    }

    void ShowTooltipsForCurrentProvider()
    {
        if (tooltipProvider != null)
        {
            ShowNewTooltips(tooltipProvider.tooltips);
        }
    }

    /// <summary>
    /// Returns without running the base layout if either the provider or the anchor transform is
    /// missing.
    /// </summary>
    protected override void UpdateLayoutAndPosition()
    {

        if (tooltipProvider == null)
        {
            Log.Error(LogGroups.Gameplay, "Missing tooltip provider to update tooltip container.");
            return;
        }
        if (cachedTriggeredUiRectTransform == null)
        {
            Log.Error(LogGroups.Gameplay, "Missing RectTransform to position the tooltip container alongwith.");
            return;
        }

        Vector3[] corners = new Vector3[4];

        //Set side and if needed pivot.
        TooltipSide resolvedSide = ResolveSide(cachedTriggeredUiRectTransform.position, tooltipProvider.tooltipSide);
        float pivotAlongSide = tooltipProvider.tooltipSidePivot;
        tooltipsContainerRectTransform.pivot = GetPivot(resolvedSide, pivotAlongSide);

        cachedTriggeredUiRectTransform.GetWorldCorners(corners);
        var worldPoint = GetPositionFromCorners(corners, resolvedSide, pivotAlongSide);
        // A non-overlay source canvas needs its camera to turn world corners into screen pixels. A
        // non-overlay container canvas then maps those pixels back into its own world space.
        // Overlay canvases skip the step whose conversion they would need.
        var canvas = cachedTriggeredUiRectTransform.GetComponentInParent<Canvas>();
        if (canvas.renderMode != RenderMode.ScreenSpaceOverlay && canvas.worldCamera != null)
        {
            worldPoint = canvas.worldCamera.WorldToScreenPoint(worldPoint);
        }
        if (this.canvas != null && this.canvas.renderMode != RenderMode.ScreenSpaceOverlay && this.canvas.worldCamera != null)
        {
            worldPoint = this.canvas.worldCamera.ScreenToWorldPoint(worldPoint);
        }

        tooltipsContainerRectTransform.position = worldPoint;

        base.UpdateLayoutAndPosition();
    }

    /// <summary>
    /// The pivot sits on the edge facing the element, so the container grows away from it; Left
    /// puts x at 1, which is the right edge.
    /// </summary>
    static Vector2 GetPivot(TooltipSide side, float pivotAlongSide)
    {
        switch (side)
        {
            case TooltipSide.Left:
                return new Vector2(1f, pivotAlongSide);
            case TooltipSide.Right:
                return new Vector2(0f, pivotAlongSide);
            case TooltipSide.Bottom:
                return new Vector2(pivotAlongSide, 1f);
            case TooltipSide.Top:
            default:
                return new Vector2(pivotAlongSide, 0f);
        }
    }

    /// <summary>
    /// GetWorldCorners orders the corners bottom-left, top-left, top-right, bottom-right. For Right
    /// with pivot 0.25, the result is 0.75 of bottom-right plus 0.25 of top-right, a quarter of the
    /// way up, which matches the pivot (0, 0.25).
    /// </summary>
    public static Vector3 GetPositionFromCorners(Vector3[] corners, TooltipSide side, float pivotAlongSide)
    {
        float inverse = 1f - pivotAlongSide;
        switch (side)
        {
            case TooltipSide.Left:
                return (corners[0] * inverse) + (corners[1] * pivotAlongSide);
            case TooltipSide.Right:
                return (corners[3] * inverse) + (corners[2] * pivotAlongSide);
            case TooltipSide.Bottom:
                return (corners[0] * inverse) + (corners[3] * pivotAlongSide);
            case TooltipSide.Top:
            default:
                return (corners[1] * inverse) + (corners[2] * pivotAlongSide);
        }
    }

    /// <summary>
    /// Auto sides face toward screen centre, using integer halves; on a 1920 wide screen, a target
    /// at x 500 is below 960, so it gets Right.
    /// </summary>
    static public TooltipSide ResolveSide(Vector3 targetPos, TooltipSide side)
    {
        if (side == TooltipSide.HorizontalAuto)
            side = targetPos.x < Screen.width / 2 ? TooltipSide.Right : TooltipSide.Left;
        else if (side == TooltipSide.VerticalAuto)
            side = targetPos.y < Screen.height / 2 ? TooltipSide.Top : TooltipSide.Bottom;
        return side;
    }

    protected override float GetTopOffset()
    {
        return 0;
    }
}
