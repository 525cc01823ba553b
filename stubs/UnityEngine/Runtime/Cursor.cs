// Stand-in for the Unity engine (UnityEngine): Cursor, the mouse pointer's state (no real pointer: visibility,
// lock mode and the chosen cursor texture are recorded).
namespace UnityEngine
{
    public enum CursorMode
    {
        Auto = 0,
        ForceSoftware = 1
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
        Confined = 2
    }

    public static class Cursor
    {
        private static bool s_Visible = true;

        public static bool visible { get { return s_Visible; } set { s_Visible = value; } }

        public static CursorLockMode lockState { get; set; }

        /// <summary>The texture last given to SetCursor (null: the system cursor).</summary>
        internal static Texture2D CurrentTexture { get; private set; }
        internal static Vector2 CurrentHotspot { get; private set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            CurrentTexture = texture;
            CurrentHotspot = hotspot;
        }
    }
}
