/*
 * Shows the player's challenge (ascension) level as an icon, an optional rank number and a tooltip
 * listing the covenants active at that level. Refresh reads the level and enabled DLCs from the
 * save and passes them to SetLevel. SetLevel then updates the label, the icon tint, the icon
 * sprite and the tooltip, in that order. SetIconSize and SetIconOverride only store a field, so
 * their effect appears at the next SetLevel call.
 */
using System.Collections.Generic;
using DG.Tweening;
using LansaLix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChallengeCovenantUI : MonoBehaviour
{
    [SerializeField]
    private ChallengeCovenantDisplayData.IconSize iconSize = ChallengeCovenantDisplayData.IconSize.Medium;
    
    [SerializeField]
    private AllGameData allGameData;

    [SerializeField]
    private Image icon;
    
    [SerializeField]
    private TMP_Text rankLabel;

    [SerializeField]
    private TooltipProviderComponent tooltipProvider;

    /// <summary>
    /// Fetched from allGameData on every access rather than cached.
    /// </summary>
    private ChallengeCovenantDisplayData displayData => allGameData.GetChallengeCovenantDisplayData();

    private ColorSwapper iconColorSwapper;

    private Sprite overrideIcon;

    public void Refresh(SaveManager saveManager)
    {
        var level = saveManager.GetAscensionLevel();
        var enabledDlcs = saveManager.GetStartingConditions().EnabledDlcs;
        // At level 1 the icon shows without a number. At level 0 or below the next line hides the
        // whole component.
        SetLevel(level, enabledDlcs, showLevel: level > 1);
        gameObject.SetActive(level > 0);
    }

    public void SetLevel(int level, List<DLC> enabledDlcs, bool locked = false, bool showLevel = true)
    {
        if (rankLabel)
        {
            rankLabel.enabled = showLevel;
            if (showLevel)
            {
                TextMeshProHelper.SetTextSafe(rankLabel, LocalizationUtil.FormatNumber(level));
            }
        }
        
        // Looked up lazily and kept once found. If the icon has no ColorSwapper, the tint step is
        // skipped; otherwise locked switches the icon to its alternative colour.
        iconColorSwapper = iconColorSwapper ?? icon?.GetComponent<ColorSwapper>();
        iconColorSwapper?.SetAlternativeColor(locked);
        
        var isUnranked = level <= 0;
        // A sprite set through SetIconOverride takes precedence over the size- and rank-dependent
        // icon from displayData.
        icon.sprite = overrideIcon ?? displayData.GetIcon(iconSize, isUnranked, showLevel);

        if (tooltipProvider)
        {
            // Tooltips are cleared first so that repeated SetLevel calls replace the entry instead
            // of stacking new ones.
            tooltipProvider.ClearTooltips();
            AddCovenantTooltip(level, enabledDlcs);
        }
    }

    private void AddCovenantTooltip(int level, List<DLC> enabledDlcs)
    {
        if (tooltipProvider)
        {
            var covenants = allGameData.GetAllCovenantsForLevel(level);
            var content = new TooltipContent(displayData.GetChallengeLevelString(level), displayData.GetTooltipContent(covenants, enabledDlcs));
            content.designType = TooltipDesigner.TooltipDesignType.DefaultWide;
            tooltipProvider.AddTooltip(content);
        }
    }

    public void SetIconSize(ChallengeCovenantDisplayData.IconSize iconSize)
    {
        this.iconSize = iconSize;
    }

    public void SetIconOverride(Sprite icon)
    {
        overrideIcon = icon;
    }

    
}
