using TMPro;
using UnityEngine;

namespace LansaLix
{
    /// <summary>
    /// Sets a label's text so that it fits its box over several lines: the label keeps its authored
    /// font size as the largest size and shrinks (TextMeshPro auto-sizing) only when the text would
    /// not fit at that size.
    /// </summary>
    public class MultilineTextFitter : MonoBehaviour
    {
        [SerializeField] private TMP_Text _label;

        private float _authoredFontSize = -1f;

        private TMP_Text Label => _label != null ? _label : (_label = GetComponent<TMP_Text>());

        public void SetText(string text)
        {
            TMP_Text label = Label;
            if (label == null) {
                return;
            }

            if (_authoredFontSize < 0f) {
                _authoredFontSize = label.fontSize;
            }

            // Each text is fitted from the full size again, so a long text does not leave the next
            // short one small.
            label.fontSizeMax = _authoredFontSize;
            label.fontSize = _authoredFontSize;
            label.enableAutoSizing = true;
            label.text = text ?? string.Empty;
        }
    }
}
