/*
 * Hides itself at ascension level zero; otherwise shows the covenant UI for the saved level and
 * enabled DLCs, then passes the modifier data to the base Set.
 */
using UnityEngine;

public sealed class CovenantScoreModifierDisplay : ScoreModifierDisplay
{
	[Space]
	[SerializeField]
	private ChallengeCovenantUI covenantUI;

	public void SetUp(SaveManager saveManager, ScoreModifierData data)
	{
		if (saveManager.GetAscensionLevel() == 0)
		{
			base.gameObject.SetActive(value: false);
			data = null;
			return;
		}
		base.gameObject.SetActive(value: true);
		covenantUI.SetLevel(saveManager.GetAscensionLevel(), saveManager.GetStartingConditions().EnabledDlcs);
		Set(data);
	}
}
