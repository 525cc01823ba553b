/*
 * Fills a vertical list with rows for the saved recent share codes, at most maxRows of them, after
 * clearing the old rows, and then hides the spinner.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class RecentChallengesUI : MonoBehaviour
{
	[SerializeField] private VerticalLayoutGroup layout;
	[SerializeField] private Spinner spinner;
	
	[SerializeField] private int maxRows;
	
	private SaveManager saveManager;
	private ScreenManager screenManager;

	public void LoadRecentChallenges(SaveManager saveManager, ScreenManager screenManager)
	{
		this.saveManager = saveManager;
		this.screenManager = screenManager;
		
		layout.ClearViewList<RecentChallengesRow>();

		var sharecodes = saveManager.GetRecentSharecodes();
		// With no share codes the list stays empty, but the spinner is still turned off.
		if (sharecodes.Count > 0)
		{
			layout.PopulateViewList<string, RecentChallengesRow, SaveManager>(
				sharecodes.Take(maxRows).ToList(),
				saveManager
			);
			
		}
		
		
		ToggleSpinner(false);
	}

	public void ToggleSpinner(bool active)
	{
		spinner.Toggle(active);
	}
}
