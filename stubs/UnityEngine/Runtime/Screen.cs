// Stand-in for the Unity engine (UnityEngine): Screen, Resolution, Display, FullScreenMode and QualitySettings
// over a fixed virtual 1920x1080 monitor at 60 Hz. SetResolution really changes Screen.width/height and the mode.
using System;

namespace UnityEngine
{
    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        MaximizedWindow = 2,
        Windowed = 3
    }

    [Serializable]
    public struct Resolution
    {
        private int m_Width;
        private int m_Height;
        private int m_RefreshRate;

        public int width { get { return m_Width; } set { m_Width = value; } }
        public int height { get { return m_Height; } set { m_Height = value; } }
        public int refreshRate { get { return m_RefreshRate; } set { m_RefreshRate = value; } }

        public override string ToString()
        {
            return width + " x " + height + " @ " + refreshRate + "Hz";
        }
    }

    public static class Screen
    {
        internal const int MonitorWidth = 1920;
        internal const int MonitorHeight = 1080;
        internal const int MonitorRefreshRate = 60;

        private static int s_Width = MonitorWidth;
        private static int s_Height = MonitorHeight;
        private static FullScreenMode s_Mode = FullScreenMode.FullScreenWindow;

        public static int width { get { return s_Width; } }
        public static int height { get { return s_Height; } }
        /// <summary>
        /// Always 96 here, whereas Unity reports the DPI of the actual screen and 0 when it cannot
        /// tell.
        /// </summary>
        public static float dpi { get { return 96f; } }

        public static Rect safeArea { get { return new Rect(0f, 0f, s_Width, s_Height); } }

        /// <summary>The monitor's (desktop) resolution.</summary>
        public static Resolution currentResolution
        {
            get { return MakeResolution(MonitorWidth, MonitorHeight); }
        }

        /// <summary>The full-screen resolutions the virtual monitor offers, smallest first.</summary>
        public static Resolution[] resolutions
        {
            get
            {
                // A fixed list here, whereas Unity returns the modes that the real monitor
                // supports.
                int[,] sizes = { { 1024, 768 }, { 1280, 720 }, { 1280, 800 }, { 1366, 768 }, { 1600, 900 }, { 1680, 1050 }, { 1920, 1080 } };
                Resolution[] result = new Resolution[sizes.GetLength(0)];
                for (int i = 0; i < result.Length; i++) result[i] = MakeResolution(sizes[i, 0], sizes[i, 1]);
                return result;
            }
        }

        public static bool fullScreen
        {
            get { return s_Mode != FullScreenMode.Windowed; }
            set
            {
                if (value == fullScreen) return;
                s_Mode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
            }
        }

        public static FullScreenMode fullScreenMode
        {
            get { return s_Mode; }
            set { s_Mode = value; }
        }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            // The new size shows in width and height as soon as this returns. Unity applies the
            // switch only when the current frame ends.
            s_Width = Math.Max(1, width);
            s_Height = Math.Max(1, height);
            s_Mode = fullscreenMode;
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
        }

        internal static Resolution MakeResolution(int w, int h)
        {
            Resolution r = new Resolution();
            r.width = w;
            r.height = h;
            r.refreshRate = MonitorRefreshRate;
            return r;
        }
    }

    public class Display
    {
        private static readonly Display s_Main = new Display();
        private static readonly Display[] s_Displays = { s_Main };

        public static Display[] displays { get { return s_Displays; } }
        public static Display main { get { return s_Main; } }

        public bool active { get { return true; } }
        public int renderingWidth { get { return Screen.width; } }
        public int renderingHeight { get { return Screen.height; } }
        public int systemWidth { get { return Screen.MonitorWidth; } }
        public int systemHeight { get { return Screen.MonitorHeight; } }

        public void Activate() { }
    }

    public static class QualitySettings
    {
        private static int s_VSyncCount = 1;

        public static int vSyncCount
        {
            get { return s_VSyncCount; }
            set { s_VSyncCount = Mathf.Clamp(value, 0, 4); }
        }
    }
}
