/*
 * UI element that says whether it can be navigated, gives a target for each direction and accepts
 * a Unity Navigation setting.
 */
using UnityEngine.UI;

public interface IExplicitNavElement
{
	bool CanBeNavigated();

	Selectable GetNavigationTarget(NavigationGroup.Direction direction);

	void SetNavigation(Navigation nav);
}
