/*
 * Shows a combat result modifier with a win or lose icon. SetResult stores the outcome before
 * calling the base Set, so the tooltip override reads the current flag.
 */
using TMPro;
using UnityEngine;

public class ResultScoreModifierDisplay : ScoreModifierDisplay
{
	[Space]
	[SerializeField] private GameObject winIcon;
	[SerializeField] private GameObject loseIcon;
	[SerializeField, LocalizedTextKey] private string winKey;
	[SerializeField, LocalizedTextKey] private string lossKey;
	[SerializeField, LocalizedTextKey] private string combatScoreFormatKey;

	private bool victory;


	public void SetResult(bool victory, ScoreModifierData data)
	{
		winIcon.SetActive(victory);
		loseIcon.SetActive(!victory);
		this.victory = victory;
		
		Set(data);
	}

	protected override void RefreshTooltipContent()
	{
		if (tooltipProvider != null && data != null) {
			string header = victory ? winKey.Localize() : lossKey.Localize();
			string body = GetLocalizedPointsString();

			// On a loss, the points text is wrapped in the combat score format; a win shows the
			// points string alone under the win header.
			if (!victory) {
				body = string.Format(combatScoreFormatKey.Localize(), body);
			}
			
			tooltipProvider.SetTooltipLocalized(header, body, TooltipDesigner.TooltipDesignType.Default);
		}
	}
}
