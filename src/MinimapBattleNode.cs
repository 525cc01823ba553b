/*
 * Shows the battle for one minimap section. Set stores the scenario, switches between the regular
 * and boss icons, resizes the node for bosses and then chooses the tooltip through
 * RefreshLocalizedContent. A null scenario hides the node through Clear instead.
 */
using UnityEngine;
using UnityEngine.UI;
using LansaLix;

public class MinimapBattleNode : MonoBehaviour {
	[SerializeField]
	private TransformResizer transformResizer;
	[SerializeField]
	private Image battleIcon;
	[SerializeField]
	private Image bossIcon;
	[SerializeField]
	private TooltipProviderComponent tooltipProvider;

	[Space]
	[SerializeField] [LocalizedTextKey(false)]
	private string defaultTooltipTitle;
	[SerializeField] [LocalizedTextKey(false)]
	private string defaultTooltipContent;

	private ScenarioData data;

	private GameUISelectableWithNavigation _selectableUI;
	public GameUISelectableWithNavigation SelectableUI => _selectableUI ?? (_selectableUI = GetComponent<GameUISelectableWithNavigation>());

	public void Set(ScenarioData scenario) {
		if (scenario == null) {
			Clear();
			return;
		}

		gameObject.SetActive(true);
		data = scenario;
		bool isBoss = scenario.GetDifficulty() == ScenarioDifficulty.Boss;

		// Zero duration makes the boss or regular dimensions apply at once, and OrNull followed by
		// ?. skips an unassigned resizer or icon.
		transformResizer.OrNull()?.ApplyAlternativeDimensions(isBoss, 0f, DG.Tweening.Ease.Unset, 0f);
		battleIcon.OrNull()?.gameObject.SetActive(!isBoss);
		bossIcon.OrNull()?.gameObject.SetActive(isBoss);
		if (isBoss && bossIcon) {
			bossIcon.sprite = scenario.GetBossIcon();
		}
		RefreshLocalizedContent();
	}

	public void RefreshLocalizedContent() {
		if (data != null && tooltipProvider) {
			// Boss battles show the scenario's own name and description, while every other battle
			// shares the serialized default title and content.
			if (data.GetDifficulty() == ScenarioDifficulty.Boss) {
				tooltipProvider.SetTooltipLocalized(data.GetBattleName(), data.GetBattleDescription(), TooltipDesigner.TooltipDesignType.Default);
			}
			else {
				tooltipProvider.SetTooltip(defaultTooltipTitle, defaultTooltipContent, TooltipDesigner.TooltipDesignType.Default);
			}
		}
	}

	public void Clear() {
		gameObject.SetActive(false);
		data = null;
	}
}
