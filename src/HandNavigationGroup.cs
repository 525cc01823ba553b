/*
 * Builds controller navigation for the hand row. RefreshNavigation rebuilds an ordered top row of
 * the energy button, the deck button, interactable cards, then the discard, end turn and exhausted
 * buttons. It sets the group's upward target from the middle element and links the exhausted
 * button down to the eaten button. The eaten button joins the row only when the exhausted button
 * is not usable; when both are usable, eaten is reached from exhausted instead.
 */
using System.Collections.Generic;
using System.Linq;
using LansaLix;
using UnityEngine;
using UnityEngine.UI;

public class HandNavigationGroup : NavigationGroup
{
	[SerializeField]
	private HandUI _handUI;

	[SerializeField]
	private GameUISelectableWithNavigation _energyButton;

	[SerializeField]
	private GameUISelectableButton _deckButton;

	[SerializeField]
	private GameUISelectableButton _discardButton;

	[SerializeField]
	private GameUISelectableButton _endTurnButton;

	[SerializeField]
	private GameUISelectableButton _exhaustedButton;

	[SerializeField]
	private GameUISelectableButton _eatenButton;

	/// <summary>
	/// Rebuilt by each RefreshNavigation; list order is the left-to-right navigation order, and
	/// IsInTopRow tests membership in it.
	/// </summary>
	private List<IExplicitNavElement> _horizSelectables = new List<IExplicitNavElement>();

	public override void RefreshNavigation()
	{
		RefreshHorizSelectables();
		SetNavigation(FigureVertNavigation());
		SetMiscNavigation();
	}

	protected override IEnumerable<IExplicitNavElement> GetNavigatableChildren()
	{
		// Null entries and elements that report they cannot be navigated are filtered out when
		// queried, not when the list is built.
		return _horizSelectables.Where((IExplicitNavElement e) => e != null && e.CanBeNavigated());
	}

	public bool IsInTopRow(IExplicitNavElement navElem)
	{
		if (navElem != null)
		{
			return _horizSelectables.Contains(navElem);
		}
		return false;
	}

	private void RefreshHorizSelectables()
	{
		_horizSelectables.Clear();
		AddHorizSelectable(_energyButton);
		AddHorizSelectable(_deckButton);
		foreach (CardUI cardUI in _handUI.GetCardUIList())
		{
			if (cardUI.IsCardInteractable())
			{
				// Cards skip the IsInteractable check; a selectable that is not a
				// GameUISelectableButton is added as null and later dropped by
				// GetNavigatableChildren.
				_horizSelectables.Add((IExplicitNavElement)(cardUI.SelectableUI as GameUISelectableButton));
			}
		}
		AddHorizSelectable(_discardButton);
		AddHorizSelectable(_endTurnButton);
		AddHorizSelectable(_exhaustedButton);
		if (!IsInteractable(_exhaustedButton))
		{
			AddHorizSelectable(_eatenButton);
		}
	}

	private void AddHorizSelectable(Selectable selectable)
	{
		if (IsInteractable(selectable))
		{
			// A selectable that does not implement IExplicitNavElement is added as null.
			_horizSelectables.Add(selectable as IExplicitNavElement);
		}
	}

	private static bool IsInteractable(Selectable selectable)
	{
		// A selectable counts as usable only if it is active, interactable, and has a navigation
		// mode other than None.
		if (selectable.isActiveAndEnabled && selectable.IsInteractable())
		{
			return selectable.navigation.mode != Navigation.Mode.None;
		}
		return false;
	}

	private Navigation FigureVertNavigation()
	{
		// Uses the middle entry: with seven entries, index 3 is used, and its upward neighbour
		// becomes the group's up target. If no selectable is found, selectOnUp stays null.
		Selectable selectable = _horizSelectables.GetValueOrDefault(_horizSelectables.Count / 2) as Selectable;
		Navigation result = default(Navigation);
		result.mode = Navigation.Mode.Explicit;
		result.selectOnUp = selectable?.FindSelectable(Vector3.up);
		return result;
	}

	private void SetMiscNavigation()
	{
		if (IsInteractable(_exhaustedButton) && IsInteractable(_eatenButton))
		{
			Navigation navigation = _exhaustedButton.navigation;
			navigation.mode = Navigation.Mode.Explicit;
			navigation.selectOnDown = _eatenButton;
			_exhaustedButton.navigation = navigation;
			// The eaten button gets a fresh Automatic navigation instead of a copy of the
			// exhausted button's settings.
			navigation = default(Navigation);
			navigation.mode = Navigation.Mode.Automatic;
			_eatenButton.navigation = navigation;
		}
	}
}
