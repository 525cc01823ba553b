/*
 * Shows an immediate-mode GUI window in which the player types feedback. The screen sits at top
 * priority with no HUD. The SaveManager that sends the feedback is mapped in when providers arrive
 * and unmapped when they are removed. On Submit, a PNG capture in persistent storage is re-encoded
 * as a smaller JPEG, and the text and the JPEG path go to SendFeedback before the screen closes.
 */
using System.IO;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

public sealed class FeedbackEntryUI : UIScreen
{
    /// <summary>
    /// Both paths are in the persistent data folder: ConvertCapturedPngToJpg reads the PNG and
    /// writes the JPEG.
    /// </summary>
    public static string ScreenshotPathFilePathRaw { get { return Path.Combine(Application.persistentDataPath, "capture.png"); } }
    public static string ScreenshotPathFilePathCompressed { get { return Path.Combine(Application.persistentDataPath, "capture.jpg"); } }

    private SaveManager _saveManager;
    private string _feedbackBody;

    [SerializeField]
    private GUIStyle _windowGuiStyle;

    private const int BUFFER_PIXELS = 80;
    private const int FONT_SIZE = 20;
    private const string TEXT_ENTRY_CONTROL_NAME = "text_entry_control";

    public override ScreenName GetScreenName()
    {
        return ScreenName.FeedbackEntry;
    }

    public override Hud.State GetHudState()
    {
        return Hud.State.NONE;
    }

    public override ScreenManager.ScreenPriority GetScreenPriority()
    {
        return ScreenManager.ScreenPriority.Top;
    }

    private void OnGUI()
    {
        // this forces any key press to focus on the controls for entering text
        // this will help in case the user uses keyboard to do this instead of mouse
        if (Event.current.isKey)
        {
            GUI.FocusControl(TEXT_ENTRY_CONTROL_NAME);
        }

        // Insets the window 80 pixels from every screen edge, giving 1760×920 on a 1920×1080
        // screen.
        var windowRect = new Rect(BUFFER_PIXELS, BUFFER_PIXELS, Screen.width - (BUFFER_PIXELS * 2), Screen.height - (BUFFER_PIXELS * 2));
        // OnGUI runs several times per frame, and the window is rebuilt on every call with
        // WindowFunction laying out its contents.
        windowRect = GUILayout.Window(0, windowRect, WindowFunction, "Game Feedback", _windowGuiStyle);
    }

    private void WindowFunction(int windowID)
    {
        GUIStyle exampleGuiStyle = new GUIStyle("label");
        exampleGuiStyle.fontSize = FONT_SIZE;
        GUILayout.Label("Submitting feedback will capture your log file, save game, and a screenshot.", exampleGuiStyle);
        GUILayout.Space(30);

        if (AppManager.PlatformServices.IsModSupportEnabled())
        {
            GUIStyle warningGuiStyle = new GUIStyle("label");
            warningGuiStyle.fontSize = FONT_SIZE;
            warningGuiStyle.normal = new GUIStyleState { textColor = Color.red };
            GUILayout.Label("Warning: MODS ENABLED. Please report bugs in mods to mod authors via Steam Workshop. The Monster Train development team cannot fix bugs in player-made mods.", warningGuiStyle);
            GUILayout.Space(30);
        }

        GUILayout.Label("Enter your comments below:", exampleGuiStyle);
        // OnGUI uses this name to return focus to the text area on key events.
        GUI.SetNextControlName(TEXT_ENTRY_CONTROL_NAME);
        GUIStyle style = new GUIStyle("textarea");
        style.fontSize = FONT_SIZE;
        // Leaves room for the rest of the window: 1080 − 320 − 25 gives a minimum height of 735
        // pixels.
        _feedbackBody = GUILayout.TextArea(_feedbackBody, style, GUILayout.MinHeight(Screen.height - (BUFFER_PIXELS * 4) - 25));
        GUILayout.Space(40);

        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();

        GUIStyle btnGuiStyle = new GUIStyle("button");
        btnGuiStyle.fontSize = FONT_SIZE;
        if (GUILayout.Button("Submit", btnGuiStyle, GUILayout.MaxWidth(200), GUILayout.MinHeight(50)))
        {
            // Converts first so the JPEG at the path passed below comes from the current PNG;
            // without a PNG the conversion does nothing.
            ConvertCapturedPngToJpg();
            _saveManager.SendFeedback(_feedbackBody, ScreenshotPathFilePathCompressed);
            Close();

            // Text is cleared only on Submit; Cancel keeps the typed text in _feedbackBody.
            _feedbackBody = string.Empty;
        }

        if (GUILayout.Button("Cancel", btnGuiStyle, GUILayout.MaxWidth(200), GUILayout.MinHeight(50)))
        {
            Close();
        }

        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
    }

    public override void NewProviderAvailable(IProvider newProvider)
    {
        base.NewProviderAvailable(newProvider);
        // Submit calls _saveManager, which is set here through DepInjector and unset in
        // ProviderRemoved.
        DepInjector.MapProvider(newProvider, ref _saveManager);
    }

    public override void ProviderRemoved(IProvider removeProvider)
    {
        base.ProviderRemoved(removeProvider);
        DepInjector.UnmapProvider(removeProvider, ref _saveManager);
    }

    private void ConvertCapturedPngToJpg()
    {
        if (File.Exists(ScreenshotPathFilePathRaw) == false)
        {
            return;
        }

        byte[] imageFile = File.ReadAllBytes(ScreenshotPathFilePathRaw);
        // LoadImage resizes the texture to the PNG's own dimensions, so the screen size here is
        // only initial.
        Texture2D fullSizeTexture = new Texture2D(Screen.width, Screen.height);
        fullSizeTexture.LoadImage(imageFile);

        //Downscale the image if it's too large (4k displays or more create large screenshots)
        if (fullSizeTexture.width > 1920)
        {
            // Keeps the aspect ratio while capping the width at 1920, so a 3840×2160 capture
            // becomes 1920×1080.
            float aspectRatio = ((float)fullSizeTexture.width / (float)fullSizeTexture.height);
            TextureScale.Bilinear(fullSizeTexture, 1920, (int)(1920 / aspectRatio));
        }

        // JPEG quality 75 on a 0–100 scale.
        byte[] imageCompressed = fullSizeTexture.EncodeToJPG(75);
        File.WriteAllBytes(ScreenshotPathFilePathCompressed, imageCompressed);
    }
}
