/*
 * Shows the title and description of either battle mode or a normal game and re-localizes them
 * whenever the language changes. Set stores the mode and an optional timer scalar key and
 * refreshes. The listener added in Start and removed in OnDestroy calls the same RefreshText.
 */
using LansaLix;
using TMPro;
using UnityEngine;

public class GameModeDisplay : MonoBehaviour
{
    [SerializeField] private TMP_Text titleLabel;
    [SerializeField] private TMP_Text descriptionLabel;

    [Space]
    [SerializeField, LocalizedTextKey] private string battleModeTitleKey;
    [SerializeField, LocalizedTextKey] private string battleModeDescriptionKey;
    [SerializeField, LocalizedTextKey] private string normalGameTitleKey;
    [SerializeField, LocalizedTextKey] private string normalGameDescriptionKey;

    private bool isBattleMode = false;
    private string timerScalarKey = null;

    public void Start()
    {
        CoreSignals.LanguageChanged.AddListener(OnLanguageChanged);
    }

    private void OnDestroy()
    {
        CoreSignals.LanguageChanged.RemoveListener(OnLanguageChanged);
    }

    public void Set(bool isBattleMode, string timerScalarKey = null)
    {
        this.isBattleMode = isBattleMode;
        this.timerScalarKey = timerScalarKey;
        RefreshText();
    }

    private void OnLanguageChanged()
    {
        RefreshText();
    }

    private void RefreshText()
    {
        // The battle title is built on every refresh. The localized timer scalar fills its format,
        // and a null key passes null, which string.Format renders as empty text.
        var title = string.Format(this.battleModeTitleKey.Localize(), this.timerScalarKey?.Localize());
        // A missing title or description label is skipped.
        var titleText = titleLabel.OrNull();
        if (titleText != null)
        {
            TextMeshProHelper.SetTextSafe(titleText, (isBattleMode ? title : normalGameTitleKey.Localize()));
        }
        var descriptionText = descriptionLabel.OrNull();
        if (descriptionText != null)
        {
            TextMeshProHelper.SetTextSafe(descriptionText, (isBattleMode ? battleModeDescriptionKey.Localize() : normalGameDescriptionKey.Localize()));
        }
    }
}
