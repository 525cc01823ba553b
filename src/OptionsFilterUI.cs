/*
 * Links an options filter to a row of option buttons. The selected index is stored on the filter
 * itself, so the UI holds no separate selection state. Pressing a button toggles or changes the
 * selection, plays a sound, refreshes every button's look, and raises the change signal.
 * allowNoSelection decides whether "no option" is -1, which allows a cleared state, or option 0,
 * the default that counts as inactive.
 */
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

public class OptionsFilterUI : FilterUI
{
	[SerializeField]
	private bool allowNoSelection = true;

	protected OptionsFilter optionsFilter;

	protected List<FilterOptionButton> optionButtons;

	protected int NO_OPTION_INDEX
	{
		// Example: when no selection is allowed this is -1. When it is not allowed, option 0
		// serves as the "off" state, so choosing option 0 leaves isActive false.
		get
		{
			if (!allowNoSelection)
			{
				return 0;
			}
			return -1;
		}
	}

	protected int selectedOption
	{
		get
		{
			// Without an options filter this falls back to the "no option" index, and writes are
			// ignored.
			return optionsFilter?.optionIndex ?? NO_OPTION_INDEX;
		}
		set
		{
			if (optionsFilter != null)
			{
				optionsFilter.optionIndex = value;
			}
		}
	}

	public override bool isActive => selectedOption != NO_OPTION_INDEX;

	public override IGameUIComponent GetDefaultGameUISelectable()
	{
		return optionButtons?.GetValueOrDefault(0)?.Button;
	}

	public void SetUp(Filter filter)
	{
		base.filter = filter;
		optionsFilter = filter as OptionsFilter;
		if (optionsFilter == null)
		{
			Log.Error(LogGroups.Compendium, this?.ToString() + " must be set up with an OptionsFilter.");
			return;
		}
		// The selection is reset before the buttons are built, so a reused filter starts with no
		// choice.
		selectedOption = NO_OPTION_INDEX;
		List<OptionsFilter.OptionDisplay> options = optionsFilter.GetOptions();
		optionButtons = GameObjectUtil.PopulateViewList<OptionsFilter.OptionDisplay, FilterOptionButton>(this, options);
	}

	protected override bool TryTriggerButton(IGameUIComponent triggeredUI)
	{
		if (base.TryTriggerButton(triggeredUI))
		{
			return true;
		}
		FilterOptionButton optionButton = triggeredUI?.component?.GetComponent<FilterOptionButton>();
		if ((bool)optionButton)
		{
			int optionIndex = optionButtons.IndexOf(optionButton);
			// Buttons that are not in this row return -1 and are left unhandled.
			if (optionIndex > -1)
			{
				ToggleSelectedOption(optionIndex);
				return true;
			}
		}
		return false;
	}

	public override void Clear()
	{
		selectedOption = NO_OPTION_INDEX;
		RefreshSelected();
		base.Clear();
	}

	private void ToggleSelectedOption(int optionIndex)
	{
		// Re-pressing the selected option clears it only when no selection is allowed. For
		// example, with option 2 selected, pressing 2 again gives -1 and plays the "off" sound.
		// Otherwise the pressed option is selected again.
		if (optionIndex == selectedOption && allowNoSelection)
		{
			selectedOption = NO_OPTION_INDEX;
			SoundManager.PlaySfxSignal.Dispatch("UI_LogbookFilterOff");
		}
		else
		{
			selectedOption = optionIndex;
			SoundManager.PlaySfxSignal.Dispatch("UI_LogbookFilterOn");
		}
		RefreshSelected();
		filterChangedSignal.Dispatch();
	}

	public void RefreshSelected()
	{
		for (int i = 0; i < optionButtons.Count; i++)
		{
			// When no selection is not allowed, the selected button is also disabled, so it cannot
			// be pressed again.
			optionButtons[i].SetSelected(i == selectedOption, !allowNoSelection);
		}
	}
}
