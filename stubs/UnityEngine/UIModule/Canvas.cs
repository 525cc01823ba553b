// Stand-in for the Unity engine (UnityEngine, UI module): Canvas, RenderMode and CanvasGroup. Nothing is drawn; the
// canvas keeps its render mode, sorting, camera and scale, and finds its root canvas through the hierarchy; a
// canvas group keeps alpha, interactable and blocksRaycasts.
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    public sealed class Canvas : Behaviour
    {
        private float m_ScaleFactor = 1f;

        public Canvas()
        {
            planeDistance = 100f;
        }

        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; }
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; }

        public float scaleFactor
        {
            get { return m_ScaleFactor; }
            set { m_ScaleFactor = value > 0f ? value : m_ScaleFactor; }
        }

        /// <summary>True when no canvas sits above this one in the hierarchy.</summary>
        public bool isRootCanvas
        {
            get
            {
                Transform p = transform.parent;
                return p == null || p.GetComponentInParent<Canvas>() == null;
            }
        }

        /// <summary>The top-most canvas above (or this one).</summary>
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null) root = c;
                }
                return root;
            }
        }

        /// <summary>The pixel area the canvas covers: the screen (or its camera's rectangle).</summary>
        public Rect pixelRect
        {
            get
            {
                if (renderMode == RenderMode.ScreenSpaceCamera && worldCamera != null) return worldCamera.pixelRect;
                return new Rect(0f, 0f, Screen.width, Screen.height);
            }
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        private float m_Alpha = 1f;

        public CanvasGroup()
        {
            interactable = true;
            blocksRaycasts = true;
        }

        public float alpha
        {
            get { return m_Alpha; }
            set { m_Alpha = Mathf.Clamp01(value); }
        }

        public bool interactable { get; set; }
        public bool blocksRaycasts { get; set; }
        public bool ignoreParentGroups { get; set; }
    }
}
