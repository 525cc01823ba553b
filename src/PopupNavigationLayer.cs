/// <summary>
/// Announces itself on the layer enabled and disabled signals each time this component is enabled
/// or disabled.
/// </summary>
public class PopupNavigationLayer : BaseNavigationLayer
{
	protected void OnEnable()
	{
		LayerEnabledSignal.Dispatch(this);
	}

	protected void OnDisable()
	{
		LayerDisabledSignal.Dispatch(this);
	}
}
