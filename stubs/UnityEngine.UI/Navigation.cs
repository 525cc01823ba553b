// Stand-in for Unity's UI package (UnityEngine.UI): Navigation (how a Selectable moves to its neighbours) and
// ColorBlock (the tints of a Selectable's colour transition).
using System;

namespace UnityEngine.UI
{
    /// <summary>
    /// Both structs compare field by field, and Selectable's navigation and colors setters use that
    /// comparison to skip redoing the state transition when the value assigned is unchanged; each
    /// default property builds a fresh value with the settings a new Selectable starts with.
    /// </summary>
    [Serializable]
    public struct Navigation : IEquatable<Navigation>
    {
        [Flags]
        public enum Mode
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Automatic = 3,
            Explicit = 4
        }

        [SerializeField]
        private Mode m_Mode;

        [SerializeField]
        private Selectable m_SelectOnUp;

        [SerializeField]
        private Selectable m_SelectOnDown;

        [SerializeField]
        private Selectable m_SelectOnLeft;

        [SerializeField]
        private Selectable m_SelectOnRight;

        public Mode mode
        {
            get { return m_Mode; }
            set { m_Mode = value; }
        }

        public Selectable selectOnUp
        {
            get { return m_SelectOnUp; }
            set { m_SelectOnUp = value; }
        }

        public Selectable selectOnDown
        {
            get { return m_SelectOnDown; }
            set { m_SelectOnDown = value; }
        }

        public Selectable selectOnLeft
        {
            get { return m_SelectOnLeft; }
            set { m_SelectOnLeft = value; }
        }

        public Selectable selectOnRight
        {
            get { return m_SelectOnRight; }
            set { m_SelectOnRight = value; }
        }

        /// <summary>What a new Selectable starts with: automatic navigation.</summary>
        public static Navigation defaultNavigation
        {
            get
            {
                Navigation navigation = new Navigation();
                navigation.m_Mode = Mode.Automatic;
                return navigation;
            }
        }

        public bool Equals(Navigation other)
        {
            return mode == other.mode
                && selectOnUp == other.selectOnUp
                && selectOnDown == other.selectOnDown
                && selectOnLeft == other.selectOnLeft
                && selectOnRight == other.selectOnRight;
        }

        public override bool Equals(object obj)
        {
            return obj is Navigation && Equals((Navigation)obj);
        }

        public override int GetHashCode()
        {
            return (int)m_Mode;
        }
    }

    [Serializable]
    public struct ColorBlock : IEquatable<ColorBlock>
    {
        [SerializeField]
        private Color m_NormalColor;

        [SerializeField]
        private Color m_HighlightedColor;

        [SerializeField]
        private Color m_PressedColor;

        [SerializeField]
        private Color m_SelectedColor;

        [SerializeField]
        private Color m_DisabledColor;

        [SerializeField]
        private float m_ColorMultiplier;

        [SerializeField]
        private float m_FadeDuration;

        public Color normalColor { get { return m_NormalColor; } set { m_NormalColor = value; } }
        public Color highlightedColor { get { return m_HighlightedColor; } set { m_HighlightedColor = value; } }
        public Color pressedColor { get { return m_PressedColor; } set { m_PressedColor = value; } }
        public Color selectedColor { get { return m_SelectedColor; } set { m_SelectedColor = value; } }
        public Color disabledColor { get { return m_DisabledColor; } set { m_DisabledColor = value; } }
        public float colorMultiplier { get { return m_ColorMultiplier; } set { m_ColorMultiplier = value; } }
        public float fadeDuration { get { return m_FadeDuration; } set { m_FadeDuration = value; } }

        /// <summary>Unity's default tints: white, light grey when highlighted or selected, darker when pressed, faded when disabled.</summary>
        public static ColorBlock defaultColorBlock
        {
            get
            {
                ColorBlock block = new ColorBlock();
                block.m_NormalColor = new Color32(255, 255, 255, 255);
                block.m_HighlightedColor = new Color32(245, 245, 245, 255);
                block.m_PressedColor = new Color32(200, 200, 200, 255);
                block.m_SelectedColor = new Color32(245, 245, 245, 255);
                block.m_DisabledColor = new Color32(200, 200, 200, 128);
                block.m_ColorMultiplier = 1f;
                block.m_FadeDuration = 0.1f;
                return block;
            }
        }

        public bool Equals(ColorBlock other)
        {
            return normalColor == other.normalColor
                && highlightedColor == other.highlightedColor
                && pressedColor == other.pressedColor
                && selectedColor == other.selectedColor
                && disabledColor == other.disabledColor
                && colorMultiplier == other.colorMultiplier
                && fadeDuration == other.fadeDuration;
        }

        public override bool Equals(object obj)
        {
            return obj is ColorBlock && Equals((ColorBlock)obj);
        }

        public override int GetHashCode()
        {
            return normalColor.GetHashCode();
        }
    }
}
