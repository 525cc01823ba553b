using System.Text;
using UnityEngine;

/// <summary>
/// Names of keyboard and mouse keys for the key-mapping screen and the keyboard hint icons. A key
/// with a translation under "ScreenKeyMapping_Key_&lt;KeyCode&gt;" (or its "_Short" form) uses it;
/// any other key is named from its KeyCode ("LeftShift" reads "Left Shift", "Alpha1" reads "1").
/// </summary>
public static class KeyCodeExtensions
{
    private const string KeyNameLocalizationPrefix = "ScreenKeyMapping_Key_";
    private const string ShortSuffix = "_Short";

    public static string GetLocalizedDisplayName(this KeyCode keyCode)
    {
        string locKey = KeyNameLocalizationPrefix + keyCode;
        return locKey.HasTranslation() ? locKey.Localize() : GetPlainName(keyCode);
    }

    /// <summary>
    /// The label drawn on a blank key sprite, which is chosen by the label's length: one word keeps
    /// its name, several words shorten all but the last to their initial ("Left Shift" gives "LShift").
    /// </summary>
    public static string GetLocalizedShortDisplayName(this KeyCode keyCode)
    {
        string locKey = KeyNameLocalizationPrefix + keyCode + ShortSuffix;
        if (locKey.HasTranslation())
        {
            return locKey.Localize();
        }
        string[] words = GetPlainName(keyCode).Split(' ');
        StringBuilder label = new StringBuilder();
        for (int i = 0; i < words.Length - 1; i++)
        {
            label.Append(words[i][0]);
        }
        return label.Append(words[words.Length - 1]).ToString();
    }

    private static string GetPlainName(KeyCode keyCode)
    {
        string name = keyCode.ToString();
        if (name.StartsWith("Alpha") && name.Length == 6)
        {
            return name.Substring(5);
        }
        StringBuilder words = new StringBuilder();
        for (int i = 0; i < name.Length; i++)
        {
            bool newWord = i > 0 && ((char.IsUpper(name[i]) && !char.IsUpper(name[i - 1])) || (char.IsDigit(name[i]) && !char.IsDigit(name[i - 1])));
            if (newWord)
            {
                words.Append(' ');
            }
            words.Append(name[i]);
        }
        return words.ToString();
    }
}
