/*
 * HUD attack counter that, when there is more than one attack, formats the count and the attack
 * count together with a multistrike string instead of the base display.
 */
using TMPro;
using UnityEngine;

public sealed class PyreAttackUI : HudCountUI
{
	private int cachedNumAttacks = 1;

	[SerializeField]
	[LocalizedTextKey]
	private string multistrikeTextKey;

	public void ChangeCount(int value, int numAttacks)
	{
		// Stored before ChangeCount so ShowCount sees the new attack count.
		cachedNumAttacks = numAttacks;
		ChangeCount(value);
	}

	protected override void ShowCount(int count)
	{
		if (cachedNumAttacks > 1)
		{
			currentlyDisplayedCount = count;
			string textToSet = string.Format(multistrikeTextKey.Localize(), LocalizationUtil.FormatNumber(count), LocalizationUtil.FormatNumber(cachedNumAttacks));
			countLabel.SetTextSafe(textToSet, true);
		}
		else
		{
			base.ShowCount(count);
		}
	}
}
