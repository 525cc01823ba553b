using I2.Loc;
using LansaLix;
using TMPro;
using UnityEngine;

/// <summary>
/// Keeps a TextMeshPro label showing the translation of its localization key: on every language
/// change, and when it is re-enabled after missing one. Added to labels by TextMeshProHelper.
/// It also remembers the label's font size and style as first seen, so a pooled label restyled
/// for one use can get them back with ResetFont.
/// </summary>
public class TextMeshProLocalizer : MonoBehaviour
{
    private TMP_Text _label;
    private string _locKey;
    private string _overrideLanguage;
    private bool _listening;

    private bool _fontCaptured;
    private float _defaultFontSize;
    private FontStyles _defaultFontStyle;

    private TMP_Text Label
    {
        get
        {
            if (_label == null) {
                _label = GetComponent<TMP_Text>();
                CaptureFont();
            }
            return _label;
        }
    }

    private void Awake()
    {
        CaptureFont();
    }

    private void OnEnable()
    {
        if (!_listening) {
            CoreSignals.LanguageChanged.AddListener(Refresh);
            _listening = true;
        }
        Refresh();
    }

    private void OnDisable()
    {
        if (_listening) {
            CoreSignals.LanguageChanged.RemoveListener(Refresh);
            _listening = false;
        }
    }

    public void SetLocKey(string key)
    {
        _locKey = string.IsNullOrEmpty(key) ? string.Empty : key;
        Refresh();
    }

    /// <summary>
    /// Stops translating; the label keeps its text.
    /// </summary>
    public void ClearLocKey()
    {
        _locKey = null;
    }

    public void SetOverrideLanguage(string language)
    {
        _overrideLanguage = string.IsNullOrEmpty(language) ? null : language;
        Refresh();
    }

    /// <summary>
    /// Gives the label back the font size and style it had when first seen.
    /// </summary>
    public void ResetFont()
    {
        TMP_Text label = Label;
        if (label == null || !_fontCaptured) {
            return;
        }
        label.fontSize = _defaultFontSize;
        label.fontStyle = _defaultFontStyle;
    }

    private void Refresh()
    {
        TMP_Text label = Label;
        if (label == null || _locKey == null) {
            return;
        }
        label.text = Translate(_locKey);
    }

    private string Translate(string key)
    {
        if (key.Length == 0) {
            return string.Empty;
        }
        if (_overrideLanguage != null
            && LocalizationManager.TryGetTranslation(key, out string translation, FixForRTL: true, 0, allowLocalizationParameters: true, true, null, _overrideLanguage, null)) {
            return translation;
        }
        return key.Localize();
    }

    private void CaptureFont()
    {
        if (_fontCaptured) {
            return;
        }
        TMP_Text label = _label != null ? _label : (_label = GetComponent<TMP_Text>());
        if (label == null) {
            return;
        }
        _defaultFontSize = label.fontSize;
        _defaultFontStyle = label.fontStyle;
        _fontCaptured = true;
    }
}
