// Stand-in for Unity's UI package (UnityEngine.UI): ScrollRect. The normalized scroll position is worked out from
// where the content sits in the viewport (content as a direct child of the viewport, as Unity sets it up), and setting
// it moves the content. When there is no such content, or it is not larger than the viewport, the position set is
// kept as a plain value. Like Unity, onValueChanged fires in LateUpdate when the position has changed since the last
// frame. There is no dragging or inertia: velocity is only held.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField]
        private RectTransform m_Content;

        [SerializeField]
        private RectTransform m_Viewport;

        [SerializeField]
        private float m_ScrollSensitivity = 1f;

        [SerializeField]
        private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        private Vector2 m_Velocity;
        private Vector2 m_HeldPosition = new Vector2(0f, 1f);
        private Vector2 m_PrevPosition = new Vector2(float.NaN, float.NaN);

        public RectTransform content
        {
            get { return m_Content; }
            set { m_Content = value; }
        }

        public RectTransform viewport
        {
            get { return m_Viewport; }
            set { m_Viewport = value; }
        }

        public float scrollSensitivity
        {
            get { return m_ScrollSensitivity; }
            set { m_ScrollSensitivity = value; }
        }

        public Vector2 velocity
        {
            get { return m_Velocity; }
            set { m_Velocity = value; }
        }

        public ScrollRectEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public void StopMovement()
        {
            m_Velocity = Vector2.zero;
        }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set
            {
                SetNormalizedPosition(value.x, 0);
                SetNormalizedPosition(value.y, 1);
            }
        }

        /// <summary>0 shows the left edge of the content, 1 the right edge.</summary>
        public float horizontalNormalizedPosition
        {
            get { return GetNormalizedPosition(0); }
            set { SetNormalizedPosition(value, 0); }
        }

        /// <summary>0 shows the bottom of the content, 1 the top.</summary>
        public float verticalNormalizedPosition
        {
            get { return GetNormalizedPosition(1); }
            set { SetNormalizedPosition(value, 1); }
        }

        private RectTransform viewRect
        {
            get { return m_Viewport != null ? m_Viewport : transform as RectTransform; }
        }

        // The content's rectangle in the viewport's space, when the content is a direct child of the viewport.
        private bool TryGetBounds(int axis, out float viewMin, out float viewSize, out float contentMin, out float contentSize)
        {
            viewMin = viewSize = contentMin = contentSize = 0f;
            RectTransform view = viewRect;
            if (m_Content == null || view == null || m_Content.parent != view) return false;

            Rect viewRectangle = view.rect;
            Rect contentRectangle = m_Content.rect;
            float scale = axis == 0 ? m_Content.localScale.x : m_Content.localScale.y;
            float offset = axis == 0 ? m_Content.localPosition.x : m_Content.localPosition.y;

            viewMin = axis == 0 ? viewRectangle.xMin : viewRectangle.yMin;
            viewSize = axis == 0 ? viewRectangle.width : viewRectangle.height;
            contentMin = offset + (axis == 0 ? contentRectangle.xMin : contentRectangle.yMin) * scale;
            contentSize = (axis == 0 ? contentRectangle.width : contentRectangle.height) * scale;
            return contentSize - viewSize > 0.0001f;
        }

        private float GetNormalizedPosition(int axis)
        {
            float viewMin, viewSize, contentMin, contentSize;
            if (!TryGetBounds(axis, out viewMin, out viewSize, out contentMin, out contentSize))
            {
                return axis == 0 ? m_HeldPosition.x : m_HeldPosition.y;
            }
            return (viewMin - contentMin) / (contentSize - viewSize);
        }

        private void SetNormalizedPosition(float value, int axis)
        {
            if (axis == 0) m_HeldPosition.x = value;
            else m_HeldPosition.y = value;

            float viewMin, viewSize, contentMin, contentSize;
            if (!TryGetBounds(axis, out viewMin, out viewSize, out contentMin, out contentSize)) return;

            // Move the content so that its hidden part is split by the value.
            float wantedContentMin = viewMin - value * (contentSize - viewSize);
            Vector3 localPosition = m_Content.localPosition;
            float delta = wantedContentMin - contentMin;
            if (Mathf.Abs(delta) <= 0.01f) return;

            if (axis == 0) localPosition.x += delta;
            else localPosition.y += delta;
            m_Content.localPosition = localPosition;
            if (axis == 0) m_Velocity.x = 0f;
            else m_Velocity.y = 0f;
        }

        protected virtual void LateUpdate()
        {
            Vector2 position = normalizedPosition;
            if (position != m_PrevPosition)
            {
                bool first = float.IsNaN(m_PrevPosition.x);
                m_PrevPosition = position;
                if (!first) m_OnValueChanged.Invoke(position);
            }
        }
    }
}
