/*
 * Asks for confirmation in a localized dialog before following its URL. The dialog goes through a
 * screen manager delivered by dependency injection after Start registers the button.
 */
using UnityEngine;

public class ConfirmationUrlButton : UrlButton, IClient
{
	[SerializeField]
	[LocalizedTextKey]
	private string confirmationMessageKey;

	[SerializeField]
	[LocalizedTextKey]
	private string confirmationButtonKey;

	[SerializeField]
	[LocalizedTextKey]
	private string cancelButtonKey;

	private ScreenManager screenManager;

	private void Start()
	{
		DepInjector.AddClient(this);
	}

	private void OnDestroy()
	{
		DepInjector.RemoveClient(this);
	}

	public override void Activate()
	{
		Dialog.Data data = new Dialog.Data();
		data.content = confirmationMessageKey.Localize();
		data.button1Text = confirmationButtonKey.Localize();
		data.button2Text = cancelButtonKey.Localize();
		// Only the confirm button gets a callback, so cancelling never calls GoToUrl.
		data.callback1 = GoToUrl;
		screenManager.ShowDialog(data);
	}

	public void NewProviderAvailable(IProvider newProvider)
	{
		// Fills screenManager when a matching provider appears; Activate needs this to have
		// happened first.
		DepInjector.MapProvider(newProvider, ref screenManager);
	}

	public void NewProviderFullyInstalled(IProvider newProvider)
	{
	}

	public void ProviderRemoved(IProvider removeProvider)
	{
	}
}
