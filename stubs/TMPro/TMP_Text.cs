// Stand-in for the TextMesh Pro package (TMPro): TMP_Text and TextMeshProUGUI. The text and the properties set on it
// are kept; there is no font, layout or glyph rendering.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField]
        protected string m_text = "";

        [SerializeField]
        protected float m_fontSize = 36f;

        [SerializeField]
        protected float m_fontSizeMax = 72f;

        [SerializeField]
        protected bool m_enableAutoSizing;

        [SerializeField]
        protected FontStyles m_fontStyle = FontStyles.Normal;

        [SerializeField]
        protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;

        [SerializeField]
        protected int m_maxVisibleCharacters = 99999;

        /// <summary>The text; null is kept as an empty string.</summary>
        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? ""; }
        }

        public void SetText(string sourceText)
        {
            text = sourceText;
        }

        /// <summary>The colour's alpha.</summary>
        public float alpha
        {
            get { return color.a; }
            set
            {
                Color c = color;
                c.a = value;
                color = c;
            }
        }

        public float fontSize
        {
            get { return m_fontSize; }
            set { m_fontSize = value; }
        }

        /// <summary>The largest size auto-sizing may use.</summary>
        public float fontSizeMax
        {
            get { return m_fontSizeMax; }
            set { m_fontSizeMax = value; }
        }

        public bool enableAutoSizing
        {
            get { return m_enableAutoSizing; }
            set { m_enableAutoSizing = value; }
        }

        public FontStyles fontStyle
        {
            get { return m_fontStyle; }
            set { m_fontStyle = value; }
        }

        public TextAlignmentOptions alignment
        {
            get { return m_textAlignment; }
            set { m_textAlignment = value; }
        }

        /// <summary>How many characters are shown from the start of the text.</summary>
        public int maxVisibleCharacters
        {
            get { return m_maxVisibleCharacters; }
            set { m_maxVisibleCharacters = value; }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
