/*
 * Shows the rank line for a main and sub class pair: a label split around the two clan icons, an
 * optional covenant level and a tooltip. When either class is null, Set hides the content and
 * disables the tooltip and the selectable. A covenant level of -1 means no wins; it switches to
 * the no-wins text and tooltip keys and the alternate label color.
 */
using LansaLix;
using UnityEngine;
using UnityEngine.UI;

public class ClanCovenantRankUI : MonoBehaviour
{
    [SerializeField] private GameObject contentRoot;
    [SerializeField] private TMPro.TMP_Text preIconLabel;
    [SerializeField] private TMPro.TMP_Text postIconLabel;
    [SerializeField] private Image mainClanIcon;
    [SerializeField] private Image subClanIcon;
    [Space]
    [SerializeField] private GameObject covenantLevelRoot;
    [SerializeField] private TMPro.TMP_Text covenantLevelLabel;
    [Space]
    [SerializeField] private TooltipProviderComponent tooltipProvider;

    [SerializeField, LocalizedTextKey] private string clanCovenantRankKey;
    [SerializeField, LocalizedTextKey] private string noWinsKey;
    [SerializeField, LocalizedTextKey] private string tooltipKey;
    [SerializeField, LocalizedTextKey] private string noWinsTooltipKey;

    private ColorSwapper preIconLabelColorSwapper;
    private ColorSwapper postIconLabelColorSwapper;

    private Selectable _selectableUI;
    private Selectable selectableUI => _selectableUI ??= GetComponent<Selectable>();

    /// <summary>
    /// The localized rank text uses this token to mark where the clan icons go.
    /// </summary>
    private static readonly string[] CLAN_ICON_PLACEHOLDER = new[] { "{0}" };

    public void Set(ClassData mainClass, ClassData subClass, int covenantLevel)
    {
        bool hasClanClass = mainClass != null && subClass != null;

        contentRoot.SetActive(hasClanClass);
        tooltipProvider.enabled = hasClanClass;
        
        if (selectableUI) selectableUI.interactable = hasClanClass;
        
        if (!hasClanClass) return;
        
        var showLevel = covenantLevel != -1;
        
        covenantLevelRoot.SetActive(showLevel);

        string rankLabelKey;
        if (showLevel)
        {
            covenantLevelLabel.SetTextSafe(LocalizationUtil.FormatNumber(covenantLevel));
            rankLabelKey = clanCovenantRankKey;
        }
        else
        {
            rankLabelKey = noWinsKey;
        }

        // Example: the text "A {0} B" splits into "A " before the icons and " B" after them; text
        // without the token all goes before, and the post-icon label gets null.
        var labelSplit = rankLabelKey.Localize().Split(CLAN_ICON_PLACEHOLDER, System.StringSplitOptions.None);
        preIconLabel.SetTextSafe(labelSplit.HasIndex(0) ? labelSplit[0] : null);
        postIconLabel.SetTextSafe(labelSplit.HasIndex(1) ? labelSplit[1] : null);
        
        mainClanIcon.sprite = mainClass.GetIcon();
        subClanIcon.sprite = subClass.GetIcon();
        
        
        // The color swappers are looked up on the labels once and then cached.
        preIconLabelColorSwapper = preIconLabelColorSwapper ?? preIconLabel.GetComponent<ColorSwapper>();
        preIconLabelColorSwapper?.SetAlternativeColor(!showLevel);

        postIconLabelColorSwapper = postIconLabelColorSwapper ?? postIconLabel.GetComponent<ColorSwapper>();
        postIconLabelColorSwapper?.SetAlternativeColor(!showLevel);
        
        // The key is passed here without localizing it, unlike the rank label text.
        tooltipProvider.OrNull()?.SetTooltip(null, showLevel ? tooltipKey : noWinsTooltipKey);
    }
}
