/*
 * Owns the card filter bar: InitializeForCards creates a filter for each UI and registers every UI
 * in one list. The list order decides which UI gets input first, the order of entries in the
 * summary string, and which UI is selected by default. FilterCard accepts a card only when it
 * passes every active filter, and any change reported by a UI is passed on through
 * filterChangedSignal. Until InitializeForCards runs, the list stays null and the list-driven
 * methods do nothing, accept every card, or return an empty string.
 */
using System.Collections.Generic;
using System.Text;
using LansaLix;
using UnityEngine;

public class FilterToolbar : MonoBehaviour, INavigationLayer
{
	[SerializeField]
	private OptionsFilterUI classFilterUI;

	[SerializeField]
	private OptionsFilterUI typeFilterUI;

	[SerializeField]
	private OptionsFilterUI synthesisFilterUI;

	[SerializeField]
	private OptionsFilterUI rarityFilterUI;

	[SerializeField]
	private OptionsFilterUI costFilterUI;

	[SerializeField]
	private DropdownFilterUI masteryFilterUI;

	[SerializeField]
	private SearchFilterUI searchFilterUI;

	private ClassFilter classFilter;

	private List<FilterUI> filterUIs;

	public IGameUIComponent PreviouslySelectedUI { get; set; }

	public Signal filterChangedSignal = new Signal();

	protected void OnDestroy()
	{
		if (filterUIs != null)
		{
			foreach (FilterUI filterUI in filterUIs)
			{
				filterUI.filterChangedSignal.RemoveListener(HandleFilterChanged);
			}
		}
	}

	public bool IsSynthesisEnabled()
	{
		// When the DLC is missing the synthesis UI is deactivated, so this reports false without
		// reading its filter.
		if (synthesisFilterUI.gameObject.activeSelf)
		{
			return (synthesisFilterUI.filter as SynthesisFilter).IsToggleEnabled;
		}
		return false;
	}

	public void InitializeForCards(AllGameData allGameData, SaveManager saveManager)
	{
		// The class filter is kept so that SetClass can change it directly. SetClass therefore
		// needs this method to have run first.
		classFilterUI.SetUp(classFilter = new ClassFilter(allGameData));
		typeFilterUI.SetUp(new TypeFilter());
		synthesisFilterUI.SetUp(new SynthesisFilter());
		rarityFilterUI.SetUp(new RarityFilter());
		costFilterUI.SetUp(new CostFilter());
		masteryFilterUI.SetUp(new MasteryFilter());
		searchFilterUI.SetUp(new SearchFilter());
		filterUIs = new List<FilterUI>
		{
			masteryFilterUI, classFilterUI, typeFilterUI, synthesisFilterUI, rarityFilterUI, costFilterUI, searchFilterUI
		};
		// Without the Hellforged DLC, the synthesis UI is dropped from the list, so it never
		// filters, takes input or adds to the summary string.
		if (!AppManager.PlatformServices.IsDlcInstalled(DLC.Hellforged))
		{
			filterUIs.Remove(synthesisFilterUI);
			synthesisFilterUI.gameObject.SetActive(value: false);
		}
		foreach (FilterUI filterUI in filterUIs)
		{
			filterUI.filterChangedSignal.AddListener(HandleFilterChanged);
		}
	}

	public bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		if (filterUIs != null)
		{
			foreach (FilterUI filterUI in filterUIs)
			{
				// The first UI that handles the input stops the loop, so UIs earlier in the list
				// take priority.
				if (filterUI.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID))
				{
					return true;
				}
			}
		}
		return false;
	}

	public bool FilterCard(CardState card, SaveManager saveManager)
	{
		bool isUndiscovered = !saveManager.GetMetagameSave().HasDiscoveredCard(card.GetCardDataID());
		if (filterUIs != null)
		{
			foreach (FilterUI filterUI in filterUIs)
			{
				// An active filter rejects an undiscovered card without testing it when that
				// filter does not apply to undiscovered cards. For example, an active bucket
				// filter hides every undiscovered card. Inactive filters are skipped entirely.
				if (filterUI.isActive && ((isUndiscovered && !filterUI.filter.appliesToUndiscoveredCards) || !filterUI.filter.FilterCard(card, saveManager)))
				{
					return false;
				}
			}
		}
		return true;
	}

	public void Reset()
	{
		if (filterUIs == null)
		{
			return;
		}
		foreach (FilterUI filterUI in filterUIs)
		{
			filterUI.Clear();
		}
	}

	public string GetFilterString()
	{
		if (filterUIs == null)
		{
			return "";
		}
		StringBuilder stringBuilder = new StringBuilder();
		foreach (FilterUI filterUI in filterUIs)
		{
			if (filterUI.isActive)
			{
				// Joins each active filter's ToString with ", ". For example, two active filters
				// give "A, B".
				if (stringBuilder.Length > 0)
				{
					stringBuilder.Append(", ");
				}
				stringBuilder.Append(filterUI.filter.ToString());
			}
		}
		return stringBuilder.ToString();
	}

	public void SetClass(ClassData classData)
	{
		classFilter.SetClass(classData);
		// Refreshes the buttons and raises the change signal by hand, because changing the filter
		// directly does not go through the UI's own toggle path.
		classFilterUI.RefreshSelected();
		HandleFilterChanged();
	}

	private void HandleFilterChanged()
	{
		filterChangedSignal.Dispatch();
	}

	public void SetLayerNavigatable(bool navigatable)
	{
		InputManager.ToggleSelectableNavigation(base.transform, navigatable);
	}

	public IGameUIComponent GetDefaultGameUISelectable()
	{
		InputManager inst = InputManager.Inst;
		// With a gamepad, focus starts on the class filter. Otherwise it starts on the first UI in
		// the list, which is the mastery dropdown.
		if (inst != null && inst.currentInputDeviceMode == InputDeviceType.Gamepad)
		{
			return classFilterUI?.GetDefaultGameUISelectable();
		}
		return filterUIs?.GetValueOrDefault(0)?.GetDefaultGameUISelectable();
	}
}
