/*
 * Base for preview panels placed beside a target rect. It sets the scale from the large UI
 * preference, moves to the point on the target's chosen side given by the pivot, and offsets by
 * margin away from the target. It can keep the current position on one axis, then pushes itself up
 * if the preview's bottom falls below the screen bottom plus bottomBuffer. Subclasses supply
 * previewRectTransform; without it the bottom check is skipped.
 */
using UnityEngine;

public abstract class PreviewTooltip : MonoBehaviour
{
    protected enum Axis { None = 0, Horizontal, Vertical }
    
    [SerializeField] protected TooltipSide tooltipSide;
    [SerializeField] protected Axis lockAxis;
    /// <summary>
    /// Fraction along the chosen side of the target where the preview is anchored, from 0 to 1.
    /// </summary>
    [SerializeField, Range(0f, 1f)] protected float tooltipSidePivot = 0.5f;
    [SerializeField] protected float margin = 5f;
    [SerializeField] protected float bottomBuffer = 10f;
    [SerializeField] protected float largeUIScale = 1.2f;

    protected virtual RectTransform previewRectTransform { get; set; } = null;
    protected void Place(RectTransform target)
    {
        // make sure the current size matches the setting
        float scale = PreferencesManager.Instance.UseLargeUIScale() ? largeUIScale : 1f;
        transform.SetScale(scale, scale);
        
        Vector3[] targetFourCorners = new Vector3[4];
        target.GetWorldCorners(targetFourCorners);
        Vector3 targetBorderPosition = UIElementTooltipContainer.GetPositionFromCorners(targetFourCorners, tooltipSide, tooltipSidePivot);

        switch (tooltipSide)
        {
            // Margin always pushes away from the target: up for Top, down for Bottom, left for
            // Left and right for Right; any other side value gets no margin.
            case TooltipSide.Top: targetBorderPosition.y += margin; break;
            case TooltipSide.Bottom: targetBorderPosition.y -= margin; break;
            case TooltipSide.Left: targetBorderPosition.x -= margin; break;
            case TooltipSide.Right: targetBorderPosition.x += margin; break;
        }

        // keep the current position on the locked axis
        if (lockAxis == Axis.Horizontal)
        {
            targetBorderPosition.x = transform.position.x;
        }
        else if (lockAxis == Axis.Vertical)
        {
            targetBorderPosition.y = transform.position.y;
        }

        transform.position = targetBorderPosition;
        
        // check if anything needs to be shifted to fit onscreen
        if (previewRectTransform != null)
        {
            Vector3[] fourCorners = new Vector3[4];
            previewRectTransform.GetWorldCorners(fourCorners);
            // The screen origin mapped through the main camera gives the bottom-left point, and
            // fourCorners[0] is the preview's bottom-left corner. For example, a bottom at -3 with
            // a screen bottom of 0 and a buffer of 10 shifts the panel up by 13.
            Vector3 playerScreenBottomLeftPosition = Camera.main.ScreenToWorldPoint(Vector3.zero);
            if (fourCorners[0].y < playerScreenBottomLeftPosition.y + bottomBuffer)
            {
                var deltaY = (playerScreenBottomLeftPosition.y + bottomBuffer) - fourCorners[0].y;
                transform.AdjustPosition(0, deltaY, 0);
            }
        }
    }
}
