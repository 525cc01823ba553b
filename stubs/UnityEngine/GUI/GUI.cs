// Stand-in for the Unity engine (UnityEngine): the immediate-mode GUI (GUI, GUILayout, GUIStyle, GUIStyleState,
// GUISkin, GUILayoutOption). There is no OnGUI pass here, so nothing is drawn or clicked: buttons answer false, text
// areas give their text back, windows keep their rectangle; styles hold what is set on them.
using System;

namespace UnityEngine
{
    public class GUIStyleState
    {
        public GUIStyleState()
        {
            textColor = Color.black;
        }

        public Color textColor { get; set; }
        public Texture2D background { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyle()
        {
            name = "";
            normal = new GUIStyleState();
            margin = new RectOffset();
            padding = new RectOffset();
        }

        public GUIStyle(GUIStyle other) : this()
        {
            if (other == null) return;
            name = other.name;
            fontSize = other.fontSize;
            wordWrap = other.wordWrap;
            richText = other.richText;
            normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
            margin = new RectOffset(other.margin.left, other.margin.right, other.margin.top, other.margin.bottom);
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
        }

        /// <summary>A style named in the current skin ("label", "button", "textarea", "window" ...).</summary>
        public static implicit operator GUIStyle(string str)
        {
            return GUI.skin.GetStyle(str);
        }

        public string name { get; set; }
        public int fontSize { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; }
        public GUIStyleState normal { get; set; }
        public RectOffset margin { get; set; }
        public RectOffset padding { get; set; }
    }

    public sealed class GUISkin
    {
        private readonly GUIStyle m_Label = new GUIStyle { name = "label", wordWrap = true };
        private readonly GUIStyle m_Button = new GUIStyle { name = "button" };
        private readonly GUIStyle m_TextArea = new GUIStyle { name = "textarea", wordWrap = true };
        private readonly GUIStyle m_TextField = new GUIStyle { name = "textfield" };
        private readonly GUIStyle m_Window = new GUIStyle { name = "window" };
        private readonly GUIStyle m_Box = new GUIStyle { name = "box" };

        public GUIStyle label { get { return m_Label; } }
        public GUIStyle button { get { return m_Button; } }
        public GUIStyle textArea { get { return m_TextArea; } }
        public GUIStyle textField { get { return m_TextField; } }
        public GUIStyle window { get { return m_Window; } }
        public GUIStyle box { get { return m_Box; } }

        public GUIStyle GetStyle(string styleName)
        {
            switch ((styleName ?? "").ToLowerInvariant())
            {
                case "label": return m_Label;
                case "button": return m_Button;
                case "textarea": return m_TextArea;
                case "textfield": return m_TextField;
                case "window": return m_Window;
                case "box": return m_Box;
                default:
                    Debug.LogWarning("Unable to find style '" + styleName + "' in skin 'GameSkin'");
                    // An unknown name gives a new style carrying that name on every call, whereas
                    // Unity hands back the skin's one shared error style.
                    return new GUIStyle { name = styleName };
            }
        }
    }

    public sealed class GUILayoutOption
    {
        internal enum Type { MinWidth, MaxWidth, MinHeight, MaxHeight }

        internal readonly Type type;
        internal readonly float value;

        internal GUILayoutOption(Type type, float value)
        {
            this.type = type;
            this.value = value;
        }
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        private static readonly GUISkin s_Skin = new GUISkin();
        private static string s_NextControlName;
        private static string s_FocusedControl = "";

        /// <summary>The name given to the next control, and the control that has the keyboard focus (recorded only).</summary>
        internal static string NextControlName { get { return s_NextControlName; } }
        internal static string FocusedControl { get { return s_FocusedControl; } }

        public static GUISkin skin { get { return s_Skin; } }

        /// <summary>
        /// Here the name stays set until the next call, since no control ever takes it up; in Unity
        /// the next control claims it.
        /// </summary>
        public static void SetNextControlName(string name) { s_NextControlName = name; }

        public static void FocusControl(string name) { s_FocusedControl = name ?? ""; }
    }

    public static class GUILayout
    {
        public static GUILayoutOption MaxWidth(float maxWidth) { return new GUILayoutOption(GUILayoutOption.Type.MaxWidth, maxWidth); }
        public static GUILayoutOption MinWidth(float minWidth) { return new GUILayoutOption(GUILayoutOption.Type.MinWidth, minWidth); }
        public static GUILayoutOption MaxHeight(float maxHeight) { return new GUILayoutOption(GUILayoutOption.Type.MaxHeight, maxHeight); }
        public static GUILayoutOption MinHeight(float minHeight) { return new GUILayoutOption(GUILayoutOption.Type.MinHeight, minHeight); }

        public static void Label(string text, params GUILayoutOption[] options) { }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }

        public static bool Button(string text, params GUILayoutOption[] options) { return false; }
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return false; }

        public static string TextArea(string text, params GUILayoutOption[] options) { return text; }
        public static string TextArea(string text, GUIStyle style, params GUILayoutOption[] options) { return text; }

        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }

        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }

        /// <summary>
        /// The window function is never called here, so nothing inside it runs; Unity calls it to
        /// lay out and handle the window's contents.
        /// </summary>
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options) { return screenRect; }
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, GUIStyle style, params GUILayoutOption[] options) { return screenRect; }
    }
}
