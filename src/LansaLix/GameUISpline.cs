using System.Collections.Generic;
using UnityEngine;

namespace LansaLix
{
    /// <summary>
    /// The targeting arrow drawn while a card is dragged toward a target: a row of points laid
    /// along a curve from the card to the cursor, all in the current selection colour. The points
    /// are made from a prefab under this object on first use.
    /// </summary>
    public class GameUISpline : MonoBehaviour
    {
        [SerializeField]
        private GameUISplinePoint pointPrefab = null;

        [SerializeField]
        private int pointCount = 12;

        /// <summary>
        /// How far the middle of the curve bows up, as a fraction of the start-to-end distance.
        /// </summary>
        [SerializeField]
        private float arcHeight = 0.35f;

        /// <summary>
        /// The last point is pulsed by this much when the selection style changes.
        /// </summary>
        [SerializeField]
        private float endPulseSize = 0.2f;

        private List<GameUISplinePoint> points;
        private bool isEnabled;
        private Color currentColor = Color.white;
        private RectTransform rectTransform;
        private Canvas canvas;

        private void Awake()
        {
            // The arrow starts hidden until a card is dragged out.
            gameObject.SetActive(isEnabled);
        }

        public bool IsEnabled()
        {
            return isEnabled;
        }

        public void SetEnabled(bool setEnabled)
        {
            isEnabled = setEnabled;
            gameObject.SetActive(setEnabled);
        }

        public void SetSelectionStyle(SelectionStyle style)
        {
            Color color = style.OutlineColor;
            bool changed = color != currentColor;
            currentColor = color;
            EnsurePoints();
            foreach (GameUISplinePoint point in points)
            {
                point.SetColor(color);
            }
            if (changed && points.Count > 0 && isEnabled)
            {
                points[points.Count - 1].PulsePoint(endPulseSize);
            }
        }

        /// <summary>
        /// Lays the points along a curve from start to end, both in screen pixels. The curve bows
        /// upward between them; the first point sits on start and the last on end.
        /// </summary>
        public void GenerateCurve(Vector2 start, Vector2 end)
        {
            EnsurePoints();
            Vector2 control = (start + end) * 0.5f + new Vector2(0f, (end - start).magnitude * arcHeight);
            Camera worldCamera = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
            for (int i = 0; i < points.Count; i++)
            {
                float t = points.Count > 1 ? (float)i / (points.Count - 1) : 1f;
                // Quadratic Bezier through start, control and end.
                float u = 1f - t;
                Vector2 position = u * u * start + 2f * u * t * control + t * t * end;
                points[i].SetScreenPosition(rectTransform, position, worldCamera);
            }
        }

        private void EnsurePoints()
        {
            if (points != null)
            {
                return;
            }
            rectTransform = transform as RectTransform;
            canvas = GetComponentInParent<Canvas>();
            points = new List<GameUISplinePoint>(pointCount);
            for (int i = 0; i < pointCount; i++)
            {
                GameUISplinePoint point = Instantiate(pointPrefab, transform);
                point.SetColor(currentColor);
                points.Add(point);
            }
        }
    }
}
