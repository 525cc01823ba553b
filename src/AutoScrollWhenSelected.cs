using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AutoScrollWhenSelected : MonoBehaviour, ISelectHandler
{
    [SerializeField] private int padding = 15;
    private ScrollRect scrollRect;
    private RectTransform viewportRectTransform;
    private Rect viewportBounds;
    private RectTransform rectTransform;

    /// <summary>
    /// Ensures that when this element is selected, its visible within its scroll rect.
    /// Borrows its logic from https://forum.unity.com/threads/how-to-force-a-recttransform-to-implicitly-scroll-into-view-when-selected-via-keyboard-gamepad.908106/
    /// </summary>
    public void OnSelect(BaseEventData eventData) {
        // First, save references if necessary
        scrollRect = scrollRect ?? GetComponentInParent<ScrollRect>();
        if (!scrollRect)
        {
            return;
        }

        rectTransform = rectTransform ?? transform as RectTransform;
        ScrollToKeepTargetVisible(rectTransform);
    }

    public void ScrollToKeepTargetVisible(RectTransform rectTransform)
    {
        // If there's no scroll rect, there's nothing to scroll. If this entry doesn't have a rect transform, it can't really help us
        viewportRectTransform = viewportRectTransform ?? scrollRect.viewport.transform as RectTransform;
        if (!viewportRectTransform || !rectTransform)
        {
            return;
        }

        // Now, get the world size of the viewport and this entry.
        viewportBounds = GameObjectUtil.GetWorldBounds(viewportRectTransform);
        // World-space rectangles let viewport and entry be compared in the same space.
        Rect entryBounds = GameObjectUtil.GetWorldBounds(rectTransform);

        // Using those, figure out if this entry is above or below the visible portion of its viewport.
        if (entryBounds.yMax > viewportBounds.yMax) {
            // This entry is too high, we need to scroll upward.
            ScrollToTargetPoint(entryBounds.max, 0);
        } else if (entryBounds.yMin < viewportBounds.yMin) {
            // The entry is too low, we need to scroll downward.
            ScrollToTargetPoint(entryBounds.min, 1);
        }
    }

    private void ScrollToTargetPoint(Vector3 targetPoint, float yPivot)
    {
        // Offset that would bring the target point to the content's origin.
        Vector3 difference = scrollRect.content.position - targetPoint;
        // Pivot 1 shifts by a viewport height so the point lands at the bottom edge rather than
        // the top.
        difference.y -= yPivot * viewportBounds.height;
        Vector3 localDifference = scrollRect.transform.InverseTransformVector(difference);
        // Padding pushes the entry inward from the edge: up by padding at pivot 1, down at pivot
        // 0.
        localDifference.y += (yPivot - 0.5f) * padding * 2;
        // Only vertical scrolling is applied; horizontal position is reset to 0.
        localDifference.x = 0f;
        scrollRect.content.anchoredPosition = localDifference;
    }
}
