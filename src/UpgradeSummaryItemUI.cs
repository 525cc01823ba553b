/*
 * Shows one line of upgrade summary text in a TextMeshPro label, logging the text verbosely first.
 */
using LansaLix.Logging;
using TMPro;
using UnityEngine;

public class UpgradeSummaryItemUI : MonoBehaviour
{
	public void Setup(string itemText)
	{
		Log.Verbose(LogGroups.Gameplay, "Running UpgradeSummaryItemUI.Setup for " + itemText);
		TextMeshProHelper.SetTextSafe(this.descriptionText, itemText, true);
	}

	[SerializeField]
	private TMP_Text descriptionText;
}
