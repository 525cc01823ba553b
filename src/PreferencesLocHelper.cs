/*
 * Builds localization keys from settings enum values by adding the enum's name to a fixed prefix.
 * It also maps a display label back to a UI scale mode. The key methods feed the Localize
 * extension.
 */
using System;

public static class PreferencesLocHelper
{

    public static string GetLocKey(this PreferencesManager.AccessibilityColorMode colorMode)
    {
        // For example, a mode named Normal produces "ScreenSettings_ColorBlindness_Normal". Here
        // colorMode.ToString() binds to the enum's own ToString and not to the extension below.
        return "ScreenSettings_ColorBlindness_" + colorMode.ToString();
    }

    /// <summary>
    /// C# picks an instance method before an extension method, so colorMode.ToString() never
    /// reaches this one. It has to be called as PreferencesLocHelper.ToString(mode).
    /// </summary>
    public static string ToString(this PreferencesManager.AccessibilityColorMode colorMode)
    {
        return colorMode.GetLocKey().Localize();
    }

    public static string GetLocKey(this PreferencesManager.UIScaleMode uiScaleMode)
    {
        return "ScreenSettings_UIScaleOption_" + uiScaleMode.ToString();
    }

    public static string GetLocKey(this GraphicsSettingsManager.FullscreenOptions fullscreenOption)
    {
        return "ScreenSettings_FullscreenOption_" + fullscreenOption.ToString();
    }

    public static PreferencesManager.UIScaleMode ParseUIScaleMode(string label)
    {
        foreach (PreferencesManager.UIScaleMode v in Enum.GetValues(typeof(PreferencesManager.UIScaleMode)))
        {
            // This is a substring match checked in enum declaration order, so the first value
            // whose name appears anywhere in the label wins. A null label throws a
            // NullReferenceException.
            if (label.Contains(v.ToString()))
            {
                return v;
            }
        }

        // Returned when no value name appears in the label.
        return PreferencesManager.UIScaleMode.Unset;
    }

}
