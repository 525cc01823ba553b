/*
 * Shows a boss's icon and a tooltip built from a scenario's battle name and description. A null
 * scenario clears both the icon and the tooltip.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class BossTargetUI : MonoBehaviour
{
	public void Set(ScenarioData bossScenario)
	{
		bossTargetIcon.sprite=bossScenario?.GetBossIcon();
		// The lookup is cached once found. If no provider exists, only the icon is updated.
		tooltipProvider=tooltipProvider??GetComponent<TooltipProviderComponent>();
		if(tooltipProvider!=null)
		{tooltipProvider.ClearTooltips();
			if(bossScenario!=null)
			{string title=string.Format(bossTargetTooltipTitleKey.Localize(), bossScenario.GetBattleName());
				tooltipProvider.AddTooltip(new TooltipContent(title, bossScenario.GetBattleDescription()));}}
	}

	[SerializeField] private Image bossTargetIcon;
	[SerializeField]
	[LocalizedTextKey(false)]
	private string bossTargetTooltipTitleKey;
	private TooltipProviderComponent tooltipProvider;
}
