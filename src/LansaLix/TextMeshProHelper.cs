using DG.Tweening;
using LansaLix.Logging;
using TMPro;
using UnityEngine;

/// <summary>
/// Null-safe text setting for TextMeshPro labels, and localized labels: SetLocKey binds a label to
/// a localization key (kept up to date when the language changes), SetTextSafe sets plain text and
/// unbinds any key, so a later language change cannot overwrite it.
/// </summary>
public static class TextMeshProHelper
{
    /// <summary>
    /// The label's localizer, added on first use; null for a null label.
    /// </summary>
    public static TextMeshProLocalizer GetLocalizeComponent(TMP_Text label)
    {
        if (label == null) {
            return null;
        }
        TextMeshProLocalizer localizer = label.GetComponent<TextMeshProLocalizer>();
        if (localizer == null) {
            localizer = label.gameObject.AddComponent<TextMeshProLocalizer>();
        }
        return localizer;
    }

    /// <summary>
    /// Sets plain text and unbinds any localization key. A null or empty text is expected only
    /// when allowNullOrEmpty says so; otherwise it is logged (it usually means a missing string)
    /// and the label is cleared all the same. interruptTween first stops tweens running on the
    /// label, such as a fade or a reveal, so they cannot act on the new text.
    /// </summary>
    public static void SetTextSafe(this TMP_Text label, string text = null, bool allowNullOrEmpty = false, bool interruptTween = false)
    {
        if (label == null) {
            return;
        }

        if (string.IsNullOrEmpty(text)) {
            if (!allowNullOrEmpty) {
                Log.Verbose(LogGroups.UI, $"SetTextSafe: empty text set on {label.name}");
            }
            text = string.Empty;
        }

        TextMeshProLocalizer localizer = label.GetComponent<TextMeshProLocalizer>();
        if (localizer != null) {
            localizer.ClearLocKey();
        }

        if (interruptTween) {
            label.DOKill();
        }

        if (label.text != text) {
            label.text = text;
        }
    }

    /// <summary>
    /// Sets text built with string.Format from format and args.
    /// </summary>
    public static void SetTextSafe(this TMP_Text label, string format, params object[] args)
    {
        if (label == null) {
            return;
        }
        SetTextSafe(label, string.IsNullOrEmpty(format) ? format : string.Format(format, args));
    }

    /// <summary>
    /// Shows the translation of key and keeps it translated; a null or empty key clears the label.
    /// </summary>
    public static void SetLocKey(this TMP_Text label, string key)
    {
        GetLocalizeComponent(label)?.SetLocKey(key);
    }

    /// <summary>
    /// Treats the value as a localization key when it has a translation, and as plain text
    /// otherwise.
    /// </summary>
    public static void SetTextOrLocKey(this TMP_Text label, string textOrKey)
    {
        if (label == null) {
            return;
        }
        if (!string.IsNullOrEmpty(textOrKey) && textOrKey.HasTranslation()) {
            SetLocKey(label, textOrKey);
        }
        else {
            SetTextSafe(label, textOrKey);
        }
    }

    /// <summary>
    /// Makes the label's keys translate into language instead of the current language; null goes
    /// back to the current language.
    /// </summary>
    public static void SetOverrideLanguage(this TMP_Text label, string language)
    {
        GetLocalizeComponent(label)?.SetOverrideLanguage(language);
    }
}
