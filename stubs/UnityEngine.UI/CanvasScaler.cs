// Stand-in for Unity's UI package (UnityEngine.UI): CanvasScaler. In "scale with screen size" mode it sets its root
// canvas's scale factor each frame from the screen size against the reference resolution, blending the width and
// height ratios by matchWidthOrHeight (in log space, as Unity's default match mode does).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize,
            ScaleWithScreenSize,
            ConstantPhysicalSize
        }

        [SerializeField]
        private ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;

        [SerializeField]
        private Vector2 m_ReferenceResolution = new Vector2(800f, 600f);

        [SerializeField]
        private float m_MatchWidthOrHeight = 0f;

        public ScaleMode uiScaleMode
        {
            get { return m_UiScaleMode; }
            set { m_UiScaleMode = value; }
        }

        public Vector2 referenceResolution
        {
            get { return m_ReferenceResolution; }
            set { m_ReferenceResolution = value; }
        }

        /// <summary>0 scales by the width, 1 by the height, in between a blend.</summary>
        public float matchWidthOrHeight
        {
            get { return m_MatchWidthOrHeight; }
            set { m_MatchWidthOrHeight = value; }
        }

        protected virtual void Update()
        {
            if (m_UiScaleMode != ScaleMode.ScaleWithScreenSize) return;
            Canvas canvas = GetComponent<Canvas>();
            if (canvas == null || !canvas.isRootCanvas || canvas.renderMode == RenderMode.WorldSpace) return;
            if (m_ReferenceResolution.x <= 0f || m_ReferenceResolution.y <= 0f || Screen.width <= 0 || Screen.height <= 0) return;

            float logWidth = Mathf.Log(Screen.width / m_ReferenceResolution.x, 2f);
            float logHeight = Mathf.Log(Screen.height / m_ReferenceResolution.y, 2f);
            float logScale = Mathf.Lerp(logWidth, logHeight, m_MatchWidthOrHeight);
            canvas.scaleFactor = Mathf.Pow(2f, logScale);
        }
    }
}
