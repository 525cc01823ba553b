/*
 * Builds explicit Unity UI navigation links for a row or column of nested navigation elements.
 * Children come from the serialized override list or, failing that, from a depth-first search of
 * the transform hierarchy. That search stops descending at the first IExplicitNavElement on each
 * branch, and its result is cached in navChildren until ResetNavChildren clears it.
 * RefreshNavigation or SetNavigation stores a base Navigation and gives each navigable child a
 * copy whose previous and next links point at its neighbours' entry targets, wrapping around if
 * wrap is set. Groups nest: a group answers GetNavigationTarget by delegating to a priority target
 * or to its first or last child.
 */
using System.Collections.Generic;
using System.Linq;
using LansaLix;
using UnityEngine;
using static UnityEngine.RectTransform;
using UnityEngine.UI;

public class NavigationGroup : MonoBehaviour, IExplicitNavElement
{
	public enum Direction
	{
		Up = 0,
		Down = 1,
		Left = 2,
		Right = 3
	}

	[SerializeField]
	private Axis axis;

	[SerializeField]
	private bool wrap;

	[SerializeField]
	private List<GameObject> overrideNavChildren;

	[SerializeField]
	private GameObject overridePriorityTarget;

	/// <summary>
	/// Cached candidate children, null until the first GetNavigatableChildren call and again after
	/// ResetNavChildren; it may hold null or currently unnavigable entries, which are filtered on
	/// every read.
	/// </summary>
	private List<IExplicitNavElement> navChildren;

	private Navigation navigation;

	public bool CanBeNavigated()
	{
		// A parent group's child filter calls this, so a group with no navigable children is left
		// out of its parent's links because it has no target to offer.
		return base.isActiveAndEnabled && !GetNavigatableChildren().IsNullOrEmpty();
	}

	public virtual void RefreshNavigation()
	{
		// Starts from an empty explicit navigation, so children carry only the neighbour links
		// added in SetNavigationOfChildren.
		SetNavigation(new Navigation
		{
			mode = Navigation.Mode.Explicit
		});
	}

	public void SetNavigation(Navigation nav)
	{
		navigation = nav;
		SetNavigationOfChildren();
	}

	public Selectable GetNavigationTarget(Direction moveDirection)
	{
		IExplicitNavElement explicitNavElement = null;
		// The serialized override wins whenever its own object is active (activeSelf ignores
		// inactive parents); if it lacks an IExplicitNavElement component, the lookup falls
		// through to the virtual priority target.
		if ((bool)overridePriorityTarget && (bool)overridePriorityTarget.gameObject.activeSelf)
		{
			explicitNavElement = overridePriorityTarget.GetComponent<IExplicitNavElement>();
		}
		if (explicitNavElement == null)
		{
			explicitNavElement = GetPriorityNavigationTarget();
		}
		if (explicitNavElement == null)
		{
			// Entering from the far end: moving left into a horizontal group or up into a vertical
			// group lands on its last child, so selection continues from the nearest edge; every
			// other direction lands on the first child.
			if ((axis == Axis.Horizontal && moveDirection == Direction.Left) || (axis == Axis.Vertical && moveDirection == Direction.Up))
			{
				IEnumerable<IExplicitNavElement> obj = GetNavigatableChildren();
				explicitNavElement = ((obj != null) ? obj.LastOrDefault() : null);
			}
			else
			{
				IEnumerable<IExplicitNavElement> obj2 = GetNavigatableChildren();
				explicitNavElement = ((obj2 != null) ? obj2.FirstOrDefault() : null);
			}
		}
		// Null when nothing navigable was found; nested groups resolve recursively until a
		// Selectable is returned.
		return explicitNavElement?.GetNavigationTarget(moveDirection);
	}

	public void ResetNavChildren()
	{
		navChildren = null;
	}

	/// <summary>
	/// Subclass hook; a non-null result replaces the first or last child choice but still yields to
	/// an active overridePriorityTarget.
	/// </summary>
	protected virtual IExplicitNavElement GetPriorityNavigationTarget()
	{
		return null;
	}

	protected virtual IEnumerable<IExplicitNavElement> GetNavigatableChildren()
	{
		if (navChildren == null)
		{
			if (!overrideNavChildren.IsNullOrEmpty())
			{
				// Listed objects without an IExplicitNavElement component become null entries here
				// and are dropped by the filter below.
				navChildren = overrideNavChildren.Select((GameObject c) => c.GetComponent<IExplicitNavElement>()).ToList();
			}
			else
			{
				navChildren = new List<IExplicitNavElement>();
				FindNavChildren(base.transform, navChildren);
			}
		}
		// Lazy query: CanBeNavigated is evaluated again each time the returned sequence is
		// enumerated.
		return from e in navChildren
			where e != null && e.CanBeNavigated()
			select e;
	}

	protected virtual void SetNavigationOfChildren()
	{
		List<IExplicitNavElement> list = GetNavigatableChildren().ToList();
		for (int i = 0; i < list.Count; i++)
		{
			// Navigation is a struct, so each child starts from its own copy of the base settings
			// before neighbour links are added.
			Navigation nav = navigation;
			// Example with children A, B, C on a horizontal axis and wrap on: A gets left from C
			// and right from B, C gets left from B and right from A. Without wrap, A's left and
			// C's right keep whatever the base navigation held.
			if (i > 0)
			{
				SetPrevElement(ref nav, list[i - 1]);
			}
			else if (wrap)
			{
				SetPrevElement(ref nav, list.Last());
			}
			if (i < list.Count - 1)
			{
				SetNextElement(ref nav, list[i + 1]);
			}
			else if (wrap)
			{
				SetNextElement(ref nav, list.First());
			}
			list[i].SetNavigation(nav);
		}
	}

	private void SetPrevElement(ref Navigation nav, IExplicitNavElement element)
	{
		if (axis == Axis.Horizontal)
		{
			// Asks the neighbour for the target it exposes when entered moving left, so a nested
			// group hands back its last child.
			nav.selectOnLeft = element.GetNavigationTarget(Direction.Left);
		}
		else
		{
			nav.selectOnUp = element.GetNavigationTarget(Direction.Up);
		}
	}

	private void SetNextElement(ref Navigation nav, IExplicitNavElement element)
	{
		if (axis == Axis.Horizontal)
		{
			nav.selectOnRight = element.GetNavigationTarget(Direction.Right);
		}
		else
		{
			nav.selectOnDown = element.GetNavigationTarget(Direction.Down);
		}
	}

	private void FindNavChildren(Transform root, List<IExplicitNavElement> foundElements)
	{
		// Visits children in sibling order, which sets the navigation order; an element found on a
		// branch claims everything beneath it, so elements inside a nested group belong to that
		// group.
		foreach (Transform item in root)
		{
			IExplicitNavElement component = item.GetComponent<IExplicitNavElement>();
			if (component != null)
			{
				foundElements.Add(component);
			}
			else
			{
				FindNavChildren(item, foundElements);
			}
		}
	}

	private string PrintNav(Navigation nav)
	{
		// Debug text showing the mode and the up, right, down and left links.
		return $"{nav.mode}: ^{nav.selectOnUp} >{nav.selectOnRight} v{nav.selectOnDown} <{nav.selectOnLeft}";
	}

	/// <summary>
	/// Finds the child that is or contains ui, looking through nested groups, and returns the entry
	/// target of the following child; gives null for the last child, when ui is not found, or when
	/// ui is not an IExplicitNavElement.
	/// </summary>
	public IGameUIComponent GetNextUI(IGameUIComponent ui)
	{
		if (ui is IExplicitNavElement target)
		{
			IEnumerable<IExplicitNavElement> navigatableChildren = GetNavigatableChildren();
			for (int i = 0; i < navigatableChildren.Count() - 1; i++)
			{
				if (ElementContainsTarget(navigatableChildren.ElementAt(i), target))
				{
					return navigatableChildren.ElementAt(i + 1).GetNavigationTarget(GetNextDirection()) as IGameUIComponent;
				}
			}
		}
		return null;
	}

	private static bool ElementContainsTarget(IExplicitNavElement element, IExplicitNavElement target)
	{
		// Reference comparison on the element instances.
		if (element == target)
		{
			return true;
		}
		if (element is NavigationGroup navigationGroup)
		{
			// Reads the nested group's cached list directly, not its filtered navigable children.
			foreach (IExplicitNavElement navChild in navigationGroup.navChildren)
			{
				if (ElementContainsTarget(navChild, target))
				{
					return true;
				}
			}
		}
		return false;
	}

	private Direction GetNextDirection()
	{
		if (axis != Axis.Horizontal)
		{
			return Direction.Right;
		}
		return Direction.Down;
	}

	/// <summary>
	/// For the i-th navigable child, the values at index i of each list are gathered and handed
	/// down to every Selectable inside it, filling only links that are still unset.
	/// </summary>
	public void ApplyExternalNavTargets(List<Selectable> upNavTargets, List<Selectable> downNavTargets, List<Selectable> leftNavTargets, List<Selectable> rightNavTargets)
	{
		List<IExplicitNavElement> list = GetNavigatableChildren().ToList();
		for (int i = 0; i < list.Count; i++)
		{
			Navigation externalNav = new Navigation
			{
				selectOnUp = upNavTargets.GetValueInRange(i),
				selectOnDown = downNavTargets.GetValueInRange(i),
				selectOnLeft = leftNavTargets.GetValueInRange(i),
				selectOnRight = rightNavTargets.GetValueOrDefault(i)
			};
			ApplyExternalNavTargets(list[i], externalNav);
		}
	}

	private static void ApplyExternalNavTargets(IExplicitNavElement element, Navigation externalNav)
	{
		if (element is NavigationGroup navigationGroup)
		{
			foreach (IExplicitNavElement navigatableChild in navigationGroup.GetNavigatableChildren())
			{
				ApplyExternalNavTargets(navigatableChild, externalNav);
			}
		}
		else if (element is Selectable selectable)
		{
			Navigation navigation = selectable.navigation;
			// Existing links take precedence; external targets only fill gaps.
			navigation.selectOnUp = navigation.selectOnUp ?? externalNav.selectOnUp;
			navigation.selectOnDown = navigation.selectOnDown ?? externalNav.selectOnDown;
			navigation.selectOnLeft = navigation.selectOnLeft ?? externalNav.selectOnLeft;
			navigation.selectOnRight = navigation.selectOnRight ?? externalNav.selectOnRight;
			// Selectable.navigation returns a struct copy, so the edited copy must be assigned
			// back to take effect.
			selectable.navigation = navigation;
		}
	}
}
