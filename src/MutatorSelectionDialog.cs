/*
 * Lets the player choose up to a balance-defined number of mutators from a list of buttons and
 * reports the choice through signals. Open builds the buttons on its first call, adopts the
 * caller's list as the chosen set, refreshes each button's chosen state and shows the dialog.
 * ApplyScreenInput then sends each input to navigation, to the remove-all, randomize or confirm
 * buttons, to the close controls, or to toggling the submitted mutator. MutatorsChosenSignal
 * always carries the chosenMutators list object itself, which later toggles keep changing. Confirm
 * dispatches the chosen signal and then closes, and closing dispatches DialogClosedSignal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LansaLix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MutatorSelectionDialog : MonoBehaviour
{
	#region Public Properties

	/// <summary>
	/// Reads the ScreenDialog's Active state, while ApplyScreenInput checks gameObject.activeSelf
	/// instead.
	/// </summary>
	public bool				         IsOpen { get { return dialog.Active; } }

	/// <summary>
	/// Dispatched on randomize, on each mutator toggle, and through Confirm on confirm or
	/// remove-all.
	/// </summary>
	public Signal<List<string>>	 MutatorsChosenSignal { get; } = new Signal<List<string>>();
	public Signal				         DialogClosedSignal  { get; } = new Signal();

	#endregion

	#region Inspector Variables

	[SerializeField] AllGameData                allGameData = default;
	[SerializeField] ScreenDialog						dialog = default;
	[SerializeField] GameUISelectable			   dialogRoot = default;
	[SerializeField] TMP_Text                  instructionsLabel = default;
	[SerializeField] LayoutGroup					mutatorLayout = default;
	[SerializeField] GameUISelectableButton removeAllButton = default;
	[SerializeField] GameUISelectableButton   randomizeButton = default;
	[SerializeField] GameUISelectableButton       confirmButton = default;
	[SerializeField] FocusableNavigationLayer buttonNavigationLayer = default;
	[SerializeField, Space, LocalizedTextKey]
	string instructionsFormatKey               = default;

	#endregion

	#region Member Variables

	private SaveManager saveManager;
	/// <summary>
	/// Read from balance data in Initialize; a Submit toggle drops the oldest choices to keep the
	/// count at or below it.
	/// </summary>
	private int maxMutators;
	private List<string> chosenMutators;
	/// <summary>
	/// Null until the first Open, and that null check is what makes Initialize run only once.
	/// </summary>
	private List<MutatorButtonUI> mutatorButtons;

	#endregion

	#region Public Methods

	/// <summary>
	/// The saveManager is stored only on the first call; later calls keep using that first one.
	/// </summary>
	public void Open(List<string> mutatorIds, SaveManager saveManager)
	{
		bool firstOpen = false;
		if (mutatorButtons == null)
		{
			Initialize(saveManager);
			firstOpen = true;
		}

		// The caller's list is kept by reference, so remove-all and toggles also change it; null
		// starts an empty choice.
		chosenMutators = mutatorIds ?? new List<string>();
		RefreshMutatorUIs();

		dialog.SetActive(true, gameObject);

		// Only the first open waits a frame to move focus, because the buttons were just created.
		if (firstOpen)
		{
			StartCoroutine(SelectFirstButtonAfterInitialize());
		}
	}

	public void Close()
	{
		dialog.SetActive(false, gameObject);
		DialogClosedSignal.Dispatch();
	}

	/// <summary>
	/// Returns false only when the object is inactive; every other path returns true, so the dialog
	/// consumes all input while shown.
	/// </summary>
	public bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		if (gameObject.activeSelf == false)
		{
			return false;
		}

		// Navigation is tried first so focus movement never reaches the button and submit checks
		// below.
		if (buttonNavigationLayer.ApplyScreenInput(triggeredUI, triggeredMappingID))
		{
			return true;
		}

		if (removeAllButton.TryTrigger(triggeredUI, triggeredMappingID))
		{
			// Clearing empties the shared list, then Confirm reports the empty list and closes.
			chosenMutators.Clear();
			Confirm();
			return true;
		}
		else if (randomizeButton.TryTrigger(triggeredUI, triggeredMappingID))
		{
			List<MutatorState> randomMutators = MutatorData.GetRandomMutators(allGameData.GetAllMutatorData(), saveManager, true);
			// Replaces the chosen list with a new one, so the caller's list is no longer shared
			// after randomizing, and the dialog stays open.
			chosenMutators = randomMutators.Select(ms => ms.GetRelicDataID()).ToList();
			RefreshMutatorUIs();
			MutatorsChosenSignal.Dispatch(chosenMutators);
			return true;
		}
		else if (confirmButton.TryTrigger(triggeredUI, triggeredMappingID))
		{
			Confirm();
			return true;
		}

		switch (triggeredMappingID)
		{
			case InputManager.Controls.Close:
			case InputManager.Controls.Cancel:
			case InputManager.Controls.Escape:
				Close();
				return true;

			case InputManager.Controls.Submit:
				if (triggeredUI != null)
				{
					MutatorButtonUI mutatorButton = triggeredUI.component.GetComponent<MutatorButtonUI>();
					if (mutatorButton != null && mutatorButton.mutatorState != null)
					{
						SoundManager.PlayButtonActivatedSfxSignal.Dispatch(triggeredUI);

						// Choose or un-choose.
						// Prioritize recent selections, dropping older ones silently if necessary.
						string relicId = mutatorButton.mutatorState.GetRelicDataID();
						// Toggle example with maxMutators 2 and chosen [A, B]: submitting B gives
						// [A]; submitting C gives [A, B, C], and the loop removes index 0 to leave
						// [B, C].
						if (chosenMutators.Contains(relicId))
						{
							chosenMutators.Remove(relicId);
						}
						else
						{
							chosenMutators.Add(relicId);
							while (chosenMutators.Count > maxMutators)
							{
								chosenMutators.RemoveAt(0);
							}
						}

						MutatorsChosenSignal.Dispatch(chosenMutators);
						RefreshMutatorUIs();
						return true;
					}
				}
				// Submit on anything that is not a mutator button falls through to the click check
				// and still returns true.
				break;
		}

		if (triggeredMappingID == InputManager.Controls.Clicked)
		{
			// A click with nothing under the pointer, or on anything not part of dialogRoot,
			// closes the dialog.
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

	private void Confirm()
	{
		MutatorsChosenSignal.Dispatch(chosenMutators);
		Close();
	}

	private void Initialize(SaveManager saveManager)
	{
		this.saveManager = saveManager;

		// Buttons are listed in name order; mutators whose required DLC is not available for a new
		// run are removed before the buttons are built.
		List<MutatorState> mutatorData = allGameData.GetAllMutatorData().OrderBy(m => m.GetName()).Select(m => new MutatorState(m, null)).ToList();
		mutatorData.RemoveAll(m => saveManager.IsDlcAvailableWhenStartingRun(m.GetRequiredDLC()) == false);

		mutatorButtons = GameObjectUtil.PopulateViewList<MutatorState, MutatorButtonUI>(mutatorLayout, mutatorData);
		mutatorButtons.ForEach(ui => ui.SetStatusEffectManager(StatusEffectManager.Instance));

		maxMutators = allGameData.GetBalanceData().GetMaxMutatorCount();
		// The instructions text is localized with plural forms chosen by maxMutators.
		instructionsLabel.SetTextSafe(LocalizationUtil.LocalizeWithNumberPlural(instructionsFormatKey, maxMutators));
	}

	private IEnumerator SelectFirstButtonAfterInitialize()
	{
		// We might be told to open this dialog before its layout has initialized. Wait a frame before attempting to select a button.
		yield return null;

		// Focus is moved only in navigation input modes, and only when there is no containing
		// UIScreen or that screen allows UI navigation.
		if (InputManager.Inst.currentInputModeUsesNavigation)
		{
			var containingScreen = GetComponentInParent<UIScreen>();
			if (containingScreen == null || containingScreen.AllowUINavigation())
			{
				InputManager.Inst.SelectGameUIComponent(mutatorButtons[0].Button, true, true);
			}
		}
	}

	private void RefreshMutatorUIs()
	{
		foreach (var mutatorButton in mutatorButtons)
		{
			// Buttons without a mutatorState are skipped; the rest show chosen exactly when their
			// relic ID is in the list.
			if (mutatorButton.mutatorState != null)
			{
				mutatorButton.ToggleChosenState(chosenMutators.Contains(mutatorButton.mutatorState.GetRelicDataID()));
			}
		}
	}

	private bool IsButtonSelected()
	{
		// True when the focused component is the remove-all, randomize or confirm button.
		IGameUIComponent ownerComponent = InputManager.Inst.GetSelectedGameUIComponent(false);
		return ownerComponent != null && (ownerComponent.IsGameUIComponent(removeAllButton) || ownerComponent.IsGameUIComponent(randomizeButton) || ownerComponent.IsGameUIComponent(confirmButton));
	}

	#endregion
}
