/*
 * Links a text input field and a clear button to a search filter. Typed text is copied into the
 * filter's search string, and the filter is active only while that string is non-empty. Pressing
 * the clear button or calling Clear resets both the filter and the field and raises the change
 * signal.
 */
using LansaLix;
using UnityEngine;

public class SearchFilterUI : FilterUI
{
	[SerializeField]
	protected GameUISelectableButton clearButton;

	[SerializeField]
	protected InputFieldContainer inputField;

	public SearchFilter searchFilter;

	protected string searchString
	{
		get
		{
			// Without a search filter this reads null, and writes are ignored.
			return searchFilter?.searchString;
		}
		set
		{
			if (searchFilter != null)
			{
				searchFilter.searchString = value;
			}
		}
	}

	public override bool isActive => !string.IsNullOrEmpty(searchString);

	public override IGameUIComponent GetDefaultGameUISelectable()
	{
		return inputField.button;
	}

	public void SetUp(SearchFilter filter)
	{
		base.filter = filter;
		searchFilter = filter;
		// The listener is added on each SetUp call, so calling SetUp twice would register
		// HandleInputChanged twice.
		inputField.onValueChanged.AddListener(HandleInputChanged);
	}

	public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		// The input field gets first chance at input, before the base Submit handling.
		if (inputField.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID))
		{
			return true;
		}
		return base.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID);
	}

	protected override bool TryTriggerButton(IGameUIComponent triggeredUI)
	{
		if (triggeredUI != null && triggeredUI.IsGameUIComponent(clearButton))
		{
			Clear();
			return true;
		}
		return false;
	}

	private void HandleInputChanged(string input)
	{
		// The change signal is raised only when the text differs from the stored search string.
		if (!(input == searchString))
		{
			searchString = input;
			filterChangedSignal.Dispatch();
		}
	}

	public override void Clear()
	{
		// The filter is cleared before the field and the base change signal, so listeners see an
		// empty search.
		searchString = null;
		inputField.Clear();
		base.Clear();
	}
}
