/*
 * Binds a dropdown widget to an options filter. It fills the dropdown with the filter's option
 * labels. When the user chooses an entry, the filter's option index is set to the chosen position
 * and the filter-changed signal fires. Option 0 counts as "no filter". The active base and the
 * recolored graphics reflect whether any other option is chosen.
 */
using System.Collections.Generic;
using System.Linq;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;
using UnityEngine.UI;

public class DropdownFilterUI : FilterUI
{
	[SerializeField]
	private GameUISelectableDropdown dropdown;

	[SerializeField]
	private Image activeBase;

	[SerializeField]
	private Color defaultColor;

	[SerializeField]
	private Color activeColor;

	[SerializeField]
	private List<Graphic> recolorWhenActive;

	protected OptionsFilter optionsFilter;

	protected int NO_OPTION_INDEX => 0;

	/// <summary>
	/// Reads and writes go straight to the filter's optionIndex; without a filter, reads give 0 and
	/// writes are dropped.
	/// </summary>
	protected int selectedOption
	{
		get
		{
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
		return dropdown;
	}

	public void SetUp(Filter filter)
	{
		base.filter = filter;
		optionsFilter = filter as OptionsFilter;
		// A non-options filter leaves the dropdown unwired: no listener is added and no options
		// are set.
		if (optionsFilter == null)
		{
			Log.Error(LogGroups.Compendium, $"{this} must be set up with an OptionsFilter.");
			return;
		}
		dropdown.optionChosenSignal.AddListener(HandleOptionChosen);
		// Only labels are passed, so an option built from a sprite shows a null label in this
		// dropdown.
		dropdown.SetOptions(optionsFilter.GetOptions().Select((OptionsFilter.OptionDisplay o) => o.label).ToList());
		SetOption(NO_OPTION_INDEX);
	}

	private void OnDestroy()
	{
		GameObjectUtil.OrNull(dropdown)?.optionChosenSignal.RemoveListener(HandleOptionChosen);
	}

	private void HandleOptionChosen(int index, string value)
	{
		// The dropdown position is used as the option index directly, so the dropdown order must
		// match GetOptions.
		optionsFilter.optionIndex = index;
		RefreshColor();
		// Colors are refreshed before listeners hear about the change.
		filterChangedSignal.Dispatch();
	}

	public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		if (dropdown.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID))
		{
			return true;
		}
		return base.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID);
	}

	public override void Clear()
	{
		// The selection resets to option 0 before the base class clears its own state.
		SetOption(NO_OPTION_INDEX);
		base.Clear();
	}

	private void SetOption(int option)
	{
		selectedOption = option;
		dropdown.SetIndex(option);
		RefreshColor();
	}

	private void RefreshColor()
	{
		((Behaviour)activeBase).enabled = isActive;
		foreach (Graphic item in recolorWhenActive)
		{
			item.color = ((!isActive) ? defaultColor : activeColor);
		}
	}
}
