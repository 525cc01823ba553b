using UnityEngine;

namespace LansaLix
{
    /// <summary>
    /// Outline quad drawn behind a quad-rendered character (CharacterUIMesh). It is sized to the
    /// character quad at setup and shown, tinted in the selection colour, while the character is
    /// highlighted as a target.
    /// </summary>
    [RequireComponent(typeof(MeshRenderer))]
    public class CharacterUIOutlineMesh : MonoBehaviour
    {
        /// <summary>
        /// How much larger than the character quad the outline is drawn.
        /// </summary>
        [SerializeField]
        private float outlineScale = 1.05f;

        private MeshRenderer meshRenderer;
        private Material material;

        private void OnDestroy()
        {
            if (material != null)
            {
                Destroy(material);
            }
        }

        /// <summary>
        /// Sizes the outline to its character quad (the parent) and hides it until highlighted.
        /// </summary>
        public void Setup()
        {
            if (meshRenderer == null)
            {
                meshRenderer = GetComponent<MeshRenderer>();
                // An own material instance, so tinting one outline leaves the others alone.
                material = meshRenderer.material;
            }
            transform.localScale = Vector3.one * outlineScale;
            meshRenderer.enabled = false;
        }

        public void SetHighlightVisible(bool setVisible, SelectionStyle highlightColor)
        {
            if (meshRenderer == null)
            {
                Setup();
            }
            if (setVisible)
            {
                material.color = highlightColor.OutlineColor;
            }
            meshRenderer.enabled = setVisible;
        }
    }
}
