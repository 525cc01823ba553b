/*
 * Waits for the dependency injector to supply a screen manager, then starts a coroutine that shows
 * the intro video screen one frame later. Trace messages are logged along the way.
 */
using UnityEngine;
using System.Collections;
using LansaLix;

public class StartGame : MonoBehaviour, IClient
{
    private ScreenManager screenManager;

    void Start()
    {
        AppManager.LogBlackScreenTrace(ScreenName.Loading, "StartGame.Start");
        DepInjector.AddClient(this);
        AppManager.LogBlackScreenTrace(ScreenName.Loading, "StartGame.Start 2");
    }

    void OnDestroy()
    {
        DepInjector.RemoveClient(this);
    }

    public void NewProviderAvailable(IProvider newProvider)
    {
        // The coroutine starts only when MapProvider returns true for this provider, so other
        // providers do not trigger a screen change.
        if (DepInjector.MapProvider(newProvider, ref screenManager))
        {
            AppManager.LogBlackScreenTrace(ScreenName.Loading, "StartGame start coroutine");
            StartCoroutine(GoToNextScreen());
        }
    }
    public void NewProviderFullyInstalled(IProvider newProvider) { }

    public void ProviderRemoved(IProvider removeProvider) { }

    IEnumerator GoToNextScreen()
    {
        AppManager.LogBlackScreenTrace(ScreenName.Loading, "StartGame.GoToNextScreen");

        // Waits one frame before asking for the next screen.
        yield return null;

        AppManager.LogBlackScreenTrace(ScreenName.Loading, "StartGame.GoToNextScreen 2");

        screenManager.ShowScreen(ScreenName.IntroFmv, null);
    }
}
