/// <summary>
/// A button state sub-component that shows or hides its own GameObject to follow the active state.
/// </summary>
public class ButtonStateGameObjectToggle : ButtonStateSubComponent
{
	protected override void SetActive(bool active)
	{
		this.gameObject.SetActive(active);
	}
}
