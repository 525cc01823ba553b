/*
 * Navigation layer that toggles whether it can be navigated, gives a default selectable and keeps
 * the previously selected UI.
 */
using LansaLix;

public interface INavigationLayer
{
	void SetLayerNavigatable(bool navigatable);

	IGameUIComponent GetDefaultGameUISelectable();

	IGameUIComponent PreviouslySelectedUI { get; set; }
}
