// Stand-in for Unity's UI package (UnityEngine.UI): Graphic and MaskableGraphic, the base of the UI components that
// draw (Image, RawImage, TMP text). They hold colour, material and raycast target; rendering is inert, so there is no
// geometry and no canvas rebuild. CrossFadeColor/CrossFadeAlpha set the renderer tint to its end value at once.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField]
        protected Material m_Material;

        [SerializeField]
        private Color m_Color = Color.white;

        [SerializeField]
        private bool m_RaycastTarget = true;

        // The tint a CanvasRenderer would multiply the colour with (set by cross fades, e.g. selectable transitions).
        private Color m_RendererColor = Color.white;

        private RectTransform m_RectTransform;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        public virtual Material material
        {
            get { return m_Material; }
            set { m_Material = value; }
        }

        /// <summary>The material the canvas would draw with; there are no mask modifiers here, so it is the material.</summary>
        public virtual Material materialForRendering
        {
            get { return material; }
        }

        public RectTransform rectTransform
        {
            get
            {
                if (m_RectTransform == null)
                {
                    m_RectTransform = transform as RectTransform;
                    if (m_RectTransform == null) m_RectTransform = GetComponent<RectTransform>();
                }
                return m_RectTransform;
            }
        }

        /// <summary>Sets the renderer tint to the target colour (no fade: rendering is inert).</summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
        }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            if (!useRGB && !useAlpha) return;
            Color result = m_RendererColor;
            if (useRGB)
            {
                result.r = targetColor.r;
                result.g = targetColor.g;
                result.b = targetColor.b;
            }
            if (useAlpha) result.a = targetColor.a;
            m_RendererColor = result;
        }

        /// <summary>Sets the renderer tint's alpha to the target alpha.</summary>
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            CrossFadeColor(new Color(1f, 1f, 1f, alpha), duration, ignoreTimeScale, true, false);
        }

        /// <summary>Would build the mesh; nothing is drawn here.</summary>
        protected virtual void UpdateGeometry() { }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }
}
