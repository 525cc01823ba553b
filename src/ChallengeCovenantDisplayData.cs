/*
 * Holds the text keys, icons and color used to show challenge covenants, and builds tooltip and
 * level strings from them. The single-covenant tooltip uses the Hellforged description key only
 * when that DLC is enabled and a translation exists, then formats it together with the ascension
 * level. The multi-covenant overload appends one such line for each ascension covenant into a
 * single StringBuilder that all calls share. GetIcon maps a size and the disabled or empty flags
 * to one of the serialized sprites.
 */
using System.Collections.Generic;
using System.Text;
using LansaLix;
using UnityEngine;

[CreateAssetMenu(fileName = "ChallengeCovenantDisplayData", menuName = "Hades/ChallengeCovenantDisplayData", order = 2406)]
public class ChallengeCovenantDisplayData : ScriptableObject {
    [SerializeField, LocalizedTextKey(true)] private string nameKey;
    [SerializeField, LocalizedTextKey(true)] private string numberFormatKey;
    [SerializeField, LocalizedTextKey(true)] private string challengeLevelKey;
    [SerializeField, LocalizedTextKey(true)] private string unlockDescriptionKey;

    [SerializeField, Space] private Sprite smallIcon;
    [SerializeField]        private Sprite smallEmptyIcon;
    [SerializeField]        private Sprite mediumIcon;
    [SerializeField]        private Sprite largeIcon;
    [SerializeField]        private Sprite mediumDisabledIcon;
    [SerializeField]        private Color  textColor;

    [Header("SP Challenges")]
    [SerializeField, LocalizedTextKey(true)] public string spChallengesUnlockTitleKey;
    [SerializeField, LocalizedTextKey(true)] public string spChallengesUnlockDescriptionKey;
    [SerializeField]                   public Sprite spChallengesUnlockIcon;

    private readonly StringBuilder stringBuilder = new StringBuilder();

    public string GetTooltipContent(CovenantData covenant, List<DLC> enabledDlcs) {
        string sDescriptionKey = covenant.GetDescriptionKey();

        // Select Hellforged description when enabled
        bool hellforgedAvailable = LocalizationExtensions.HasTranslation(covenant.HellforgedDescriptionKey);
        if (enabledDlcs != null && enabledDlcs.Contains(DLC.Hellforged) && hellforgedAvailable) {
            sDescriptionKey = covenant.HellforgedDescriptionKey;
        }

        // numberFormatKey's localized text is the format string: {0} gets the ascension level and
        // {1} gets the description, which is localized with an effect context built from the
        // covenant.
        return string.Format(numberFormatKey.Localize(), covenant.AscensionLevel, sDescriptionKey.Localize(new CardEffectLocalizationContext(covenant, null, null, null)));
    }

    public string GetTooltipContent(IEnumerable<CovenantData> covenants, List<DLC> enabledDlcs) {
        // The builder is a field that every call reuses. Covenants with AscensionLevel 0 add
        // nothing, so input with no ascension covenants returns an empty string.
        stringBuilder.Clear();

        foreach (CovenantData covenant in covenants) {
            if (covenant.IsAscension) {
                stringBuilder.AppendLine(GetTooltipContent(covenant, enabledDlcs));
            }
        }
        return stringBuilder.ToString();
    }

    public string GetChallengeLevelString(int level) {
        return LocalizationUtil.LocalizeWithNumber(challengeLevelKey, level);
    }

    public string GetChallengeLevelString(CovenantState covenant) {
        return GetChallengeLevelString(covenant.AscensionLevel);
    }

    public string GetUnlockDescription() {
        return unlockDescriptionKey.Localize();
    }

    public enum IconSize {
        Small, 
        Medium, 
        Large,
    }

    public Sprite GetIcon(IconSize spriteSize, bool disabled = false, bool empty = false) {
        switch (spriteSize) {
            case IconSize.Large:  return largeIcon;
            case IconSize.Medium: return disabled ? mediumDisabledIcon : mediumIcon;
            // Small and any unlisted size fall through to the small sprites. The disabled flag
            // affects only Medium and the empty flag affects only Small, so (Large, disabled:
            // true) still returns largeIcon.
            case IconSize.Small:
            default: return empty ? smallEmptyIcon : smallIcon;
        }
    }
}
