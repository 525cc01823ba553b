/*
 * Lists the available single-player challenges and reports the pick, or null for clearing, through
 * ChallengeChosenSignal before closing. Entries are built only on the first Open, from balance
 * data filtered by DLC availability, with the metagame save given to each entry; later calls reuse
 * them and do not use their save arguments. Each Open marks the entry matching the current
 * challenge as selected. While active, ApplyScreenInput returns true for every input except a
 * submit on a mutator icon.
 */
using System.Collections.Generic;
using LansaLix;
using UnityEngine;
using UnityEngine.UI;

public class SpChallengeSelectionDialog : MonoBehaviour
{
	#region Public Properties

	public bool				         IsOpen { get { return dialog.Active; } }

	public Signal<SpChallengeData>	ChallengeChosenSignal { get; } = new Signal<SpChallengeData>();
	public Signal				         DialogClosedSignal  { get; } = new Signal();

	#endregion

	#region Inspector Variables

	[SerializeField] AllGameData            allGameData = default;
	[SerializeField] ScreenDialog						dialog = default;
	[SerializeField] GameUISelectable			   dialogRoot = default;
	[SerializeField] GameUISelectableButton   clearChallengeButton = default;
	[SerializeField] LayoutGroup					challengeLayout = default;

	#endregion

	#region Member Variables

	List<SpChallengeEntry> entries;
	private SelectableListNavigationHelper listNavigationHelper = null;

	#endregion

	#region Public Methods

	public void Open(SpChallengeData challengeData, MetagameSaveData metagameSaveData, SaveManager saveManager)
	{
		if (entries == null)
		{
			Initialize(metagameSaveData, saveManager);
		}

		foreach (var entry in entries)
        {
			// With no current challenge the right side is null, so no entry with a non-null ID is
			// marked.
			entry.ToggleSelected(entry.ChallengeData != null && entry.ChallengeData.GetID() == challengeData?.GetID());
        }

		dialog.SetActive(true, gameObject);
	}

	public void Close()
	{
		dialog.SetActive(false, gameObject);
		DialogClosedSignal.Dispatch();
	}

	public bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		if (gameObject.activeSelf == false)
		{
			return false;
		}

		switch (triggeredMappingID)
		{
			// Close controls are checked before navigation so they always dismiss the dialog.
			case InputManager.Controls.Close:
			case InputManager.Controls.Cancel:
			case InputManager.Controls.Escape:
				Close();
				return true;
		}

		// The helper is looked up on first use and cached; when none is found, navigation is
		// skipped.
		listNavigationHelper = listNavigationHelper ?? challengeLayout.GetComponent<SelectableListNavigationHelper>();
		if (listNavigationHelper && listNavigationHelper.ApplyScreenInput(triggeredUI, triggeredMappingID))
		{
			return true;
		}

		if (clearChallengeButton.TryTrigger(triggeredUI, triggeredMappingID))
		{
			// Clearing reports null as the chosen challenge and closes.
			Confirm(null);
			return true;
		}

		if (triggeredMappingID == InputManager.Controls.Submit && triggeredUI != null)
		{
			SpChallengeEntry button = triggeredUI.component.GetComponent<SpChallengeEntry>();
			if (button != null && button.ChallengeData != null)
			{
				SoundManager.PlayButtonActivatedSfxSignal.Dispatch(triggeredUI);
				Confirm(button.ChallengeData);
				return true;
			}
			else if (triggeredUI.component.GetComponent<RelicIconUI>() != null)
			{
				// Ignore.
				return false;
			}
		}

		if (triggeredMappingID == InputManager.Controls.Clicked)
		{
			// A click with nothing under the pointer, or outside dialogRoot, closes the dialog.
			if (triggeredUI == null || triggeredUI.IsGameUIComponent(dialogRoot) == false)
			{
				// Click outside
				Close();
			}
		}

		return true;
	}

	#endregion

	#region Private Methods

	private void Initialize(MetagameSaveData metagameSaveData, SaveManager saveManager)
	{
		// The challenges are copied into a new list so RemoveAll does not change the balance
		// data's own collection.
		List<SpChallengeData> challengeData = new List<SpChallengeData>(allGameData.GetBalanceData().GetSpChallenges());
		challengeData.RemoveAll(c => saveManager.IsDlcAvailableWhenStartingRun(c.GetRequiredDLC()) == false);
		entries          = GameObjectUtil.PopulateViewList<SpChallengeData, SpChallengeEntry, MetagameSaveData>(challengeLayout, challengeData, metagameSaveData);
	}

	private void Confirm(SpChallengeData data)
	{
		ChallengeChosenSignal.Dispatch(data);
		Close();
	}

	#endregion
}
