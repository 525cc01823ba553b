/*
 * Shows a win-streak count with an icon and a tooltip chosen by the streak's bucket start level.
 * Refresh clears the widget on null data, or passes the length and bucket level to Set. Set clears
 * again when the streak is zero or less and hiding is enabled; otherwise it shows the widget and
 * fills the label, tooltip, colours and icon. Clear, Set and SetTooltip are virtual, so subclasses
 * can change how each piece is shown.
 */
using DG.Tweening;
using LansaLix;
using LansaLix.Loading;
using System;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WinStreakUI : MonoBehaviour
{
    [SerializeField]
    private TMP_Text countLabel;

    [SerializeField]
    protected TooltipProviderComponent tooltipProvider;

    [SerializeField]
    private SpriteSwapper iconSwapper;

    [SerializeField]
    private GameObject content;

    [Space]

    [SerializeField]
    [LocalizedTextKeyAttribute(false)]
    private string labelFormatKey;

    [SerializeField]
    [LocalizedTextKeyAttribute(false)]
    private string tooltipTitleKey;

    [SerializeField]
    [LocalizedTextKeyAttribute(false)]
    private string tooltipBodyKey;

    [SerializeField]
    private bool disableWhenNoWinstreak = true;

    private ColorSwapper textColorSwapper;
    private ColorSwapper iconColorSwapper;

    /// <summary>
    /// Falls back to this object when no separate content object is assigned.
    /// </summary>
    private GameObject contentRoot => content.OrNull() ?? gameObject;

    private Selectable _selectableUI;

    /// <summary>
    /// Looked up once and cached; it stays null when there is no Selectable, hence the checks
    /// before use.
    /// </summary>
    private Selectable selectableUI => _selectableUI ?? (_selectableUI = GetComponent<Selectable>());

    public void Refresh(WinStreak winStreakData)
    {
        if(winStreakData == null)
        {
            Clear();
        }
        else
        {
            Set(winStreakData.length, winStreakData.bucketStartLevel);
        }
    }

    public virtual void Clear()
    {
        contentRoot.SetActive(false);

        tooltipProvider.OrNull()?.ClearTooltips();

        if(selectableUI)
        {
            selectableUI.interactable = false;
        }
    }

    protected virtual void Set(int winStreak, int lowestAscensionLevel)
    {
        // Example: a streak of 0 with hiding enabled clears the widget; with hiding disabled it
        // shows "0" in the alternative colours below.
        if(disableWhenNoWinstreak && winStreak <= 0)
        {
            Clear();
            return;
        }

        contentRoot.SetActive(true);

        if(selectableUI)
        {
            selectableUI.interactable = true;
        }

        string currentText = LocalizationUtil.FormatNumber(winStreak);
        if(labelFormatKey.HasTranslation())
        {
            // The formatted number becomes the first argument of the localized format string.
            currentText = string.Format(labelFormatKey.Localize(), currentText);
        }

        countLabel.SetTextSafe(currentText);

        RefreshTooltip(winStreak, lowestAscensionLevel);

        textColorSwapper = textColorSwapper ?? countLabel.GetComponent<ColorSwapper>();
        // Switches to the alternative colour only for a streak of zero or less, which reaches here
        // only when hiding is disabled.
        textColorSwapper?.SetAlternativeColor(winStreak <= 0, 0.0f, DG.Tweening.Ease.Unset, 0.0f);

        iconColorSwapper = iconColorSwapper ?? iconSwapper.GetComponent<ColorSwapper>();
        iconColorSwapper?.SetAlternativeColor(winStreak <= 0, 0.0f, DG.Tweening.Ease.Unset, 0.0f);

        // The icon sprite is picked by the bucket level's position in the list of bucket start
        // levels.
        int bucketId = MetagameSaveData.WINSTREAK_BUCKET_START_LEVELS.IndexOf(lowestAscensionLevel);
        iconSwapper?.SetSprite(bucketId);
    }

    private void RefreshTooltip(int streak, int lowestAscensionLevel)
    {
        if(tooltipProvider)
        {
            string bucketNameKey = WinStreak.GetBucketNameKey(lowestAscensionLevel);
            // Null when the bucket has no translated name.
            string streakBucketName = bucketNameKey.HasTranslation() ? bucketNameKey.Localize() : null;

            if(tooltipTitleKey.HasTranslation())
            {
                // The title format receives the formatted streak and the bucket name, which may be
                // null.
                streakBucketName = string.Format(tooltipTitleKey.Localize(),
                    LocalizationUtil.FormatNumber(streak),
                    streakBucketName);
            }

            StringBuilder bodyBuilder = new StringBuilder();

            if(tooltipBodyKey.HasTranslation())
            {
                bodyBuilder.AppendLine(tooltipBodyKey.Localize());
            }

            string bucketDescriptionKey = WinStreak.GetBucketDescriptionKey(lowestAscensionLevel);
            if(bucketDescriptionKey.HasTranslation())
            {
                // A blank line separates the general body from the bucket description only when
                // both are present.
                if(bodyBuilder.Length > 0)
                {
                    bodyBuilder.AppendLine();
                }

                bodyBuilder.AppendLine(bucketDescriptionKey.Localize());
            }

            SetTooltip(streakBucketName, bodyBuilder.ToString());
        }
    }

    protected virtual void SetTooltip(string title, string body)
    {
        tooltipProvider.OrNull()?.SetTooltipLocalized(title, body);
    }
}
