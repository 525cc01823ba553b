/*
 * Shows the current battle's name, its description tooltip and an icon. The boss icon is used only
 * for Boss difficulty scenarios that supply one.
 */
using LansaLix;
using LansaLix.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BattleInfoUI : MonoBehaviour
{
	[SerializeField] private Image defaultIcon;
	[SerializeField] private Image bossIcon;
	[SerializeField] private TMP_Text label;
	[SerializeField] private TooltipProviderComponent battleDescriptionTooltipProvider;

	public void Show(ScenarioData scenarioData)
	{
		if (scenarioData == null)
		{
			Log.Error(LogGroups.UI, "BattleInfoUI was passed null ScenarioData!");
			return;
		}

		this.gameObject.SetActive(true);

		// A Boss scenario without a boss icon falls back to the default icon.
		bool useBossIcon = scenarioData.GetDifficulty() == ScenarioDifficulty.Boss && scenarioData.GetBossIcon() != null;
		defaultIcon.gameObject.SetActive(useBossIcon == false);
		bossIcon.gameObject.SetActive(useBossIcon);
		if (useBossIcon)
		{
			bossIcon.sprite = scenarioData.GetBossIcon();
		}
		
		label.SetTextSafe(scenarioData.GetBattleName());
		battleDescriptionTooltipProvider.SetTooltipLocalized(string.Empty, scenarioData.GetBattleDescription(), TooltipDesigner.TooltipDesignType.Default);
	}

	public void Hide()
	{
		this.gameObject.SetActive(false);
	}
}
