/*
 * Shows one scenario's boss: a title built from the battle name, an optional description, a
 * tooltip list, the boss icon and portrait, and an icon for the scenario's first hero blessing
 * relic. A null scenario hides the view instead. Each optional reference is checked before use, so
 * a prefab can leave out the description, tooltip provider, icons or portrait and still work.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BossDetailsUI : MonoBehaviour, IDataView<ScenarioData>
{
    [SerializeField] private TMP_Text titleLabel;
    [SerializeField] private TMP_Text descriptionLabel;
    [SerializeField] private Image bossIcon;
    [SerializeField] private Image bossPortraitImage;
    [SerializeField] private RelicIconUI sinIcon;
    [SerializeField] private TooltipProviderComponent tooltipProvider;

    [SerializeField, LocalizedTextKey] private string titleFormatKey;

    public void Set(ScenarioData scenario, int index = 0)
    {
        if(scenario == null)
        {
            Clear();
            return;
        }

        gameObject.SetActive(true);

        string boardTitle = scenario.GetBattleName();
        
        // With a format key set, the localized format string receives the battle name as its first
        // format argument. With no key, the plain battle name is the title.
        if (!string.IsNullOrEmpty(titleFormatKey))
        {
            boardTitle = string.Format(titleFormatKey.Localize(), boardTitle);
        }
        
        TextMeshProHelper.SetTextSafe(titleLabel, boardTitle);

        var descriptionText = descriptionLabel.OrNull();
        if (descriptionText != null)
        {
            TextMeshProHelper.SetTextSafe(descriptionText, scenario.GetBattleDescription());
        }

        if (tooltipProvider)
        {
            // Only the first hero blessing feeds the tooltips and the sin icon below, and any
            // further blessings are not shown by this view.
            if (scenario.GetHeroBlessingData().Length > 0)
            {
                RelicState tooltipState = new RelicState(scenario.GetHeroBlessingData()[0]);
                TooltipGenerator.GetRelicTooltips(tooltipProvider.tooltips, tooltipState, StatusEffectManager.Instance, StatusEffectManager.Instance.GetRelicManager(), TooltipGenerator.OptionalFlags.MainItem | TooltipGenerator.OptionalFlags.ShowIcon);
            }
            else
            {
                tooltipProvider.ClearTooltips();
            }

            // This entry is inserted at index 0 after the relic tooltips are built, so the
            // battle's own name and description always lead the list, with or without blessings.
            tooltipProvider.tooltips.Insert(0, new TooltipContent(scenario.GetBattleName(), scenario.GetBattleDescription(), TooltipDesigner.TooltipDesignType.Default));
        }

        if (bossIcon)
        {
            bossIcon.sprite = scenario.GetBossIcon();
        }

        if (sinIcon)
        {
            if(scenario.GetHeroBlessingData().Length > 0)
            {
                sinIcon.SetStatusEffectManager(StatusEffectManager.Instance);
                sinIcon.Set(scenario.GetHeroBlessingData()[0], 0);
            }
            else
            {
                sinIcon.Clear();
            }
        }

        if(bossPortraitImage)
        {
            bossPortraitImage.sprite = scenario.GetBossPortrait();
        }
    }

    public void Clear()
    {
        gameObject.SetActive(false);
    }
}
