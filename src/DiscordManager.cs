/*
 * Wraps a DiscordClientHades in a Unity component. Start creates and enables the client, then
 * registers this object as a provider. Update pumps the client's callbacks each frame, and
 * OnDestroy shuts the client down and unregisters. Every call into the client sits in a try/catch,
 * so Discord failures are logged rather than thrown into the frame loop. The null-conditional
 * calls make presence updates and per-frame work do nothing when the client was never created.
 */
using UnityEngine;
using LansaLix;
using LansaLix.Logging;

public sealed class DiscordManager : MonoBehaviour, IProvider, IRichPresenceReceiver
{
    private DiscordClientHades client;
    
    private void Start()
    {
        AppManager.LogManagerStartBegin(GetType());

        try
        {
            client = new DiscordClientHades();
            client.OnEnable();
            // Registration happens only after OnEnable returns, so an initialization exception
            // skips it.
            DepInjector.AddProvider(this);
        }
        catch (System.Exception ex)
        {
            // Tears down whatever was set up; this also calls RemoveProvider, even when
            // AddProvider was never reached.
            DisableClient();
            Log.Error(LogGroups.Network, $"DiscordManager failure in Start: {ex}");
        }

        AppManager.LogManagerStartEnd(GetType());
    }
    
    public void UpdatePresence(RichPresenceManager.RichPresenceData data)
    {
        try
        {
            client?.UpdatePresence(data);
        }
        catch (System.Exception ex)
        {
            Log.Error(LogGroups.Network, $"DiscordManager failure in UpdatePresence: {ex}");
        }
    }

    private void Update()
    {
        AppManager.LogManagerUpdate(GetType());
        try
        {
            // Drives the client's RunCallbacks, so queued Discord events reach their handlers
            // during Update.
            client?.OnUpdate();
        }
        catch (System.Exception ex)
        {
            Log.Error(LogGroups.Network, $"DiscordManager failure in Update: {ex}");
        }
        AppManager.LogManagerUpdate(GetType(), "2");
    }

    private void OnDestroy()
    {
        DisableClient();
    }

    private void DisableClient()
    {
        try
        {
            client?.OnDisable();
            // This shares the try block with OnDisable, so if OnDisable throws, the provider is
            // not removed and the exception is only logged.
            DepInjector.RemoveProvider(this);
        }
        catch (System.Exception ex)
        {
            Log.Error(LogGroups.Network, $"DiscordManager failure in DisableClient: {ex}");
        }
    }
}
