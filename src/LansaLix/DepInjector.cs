using System.Collections.Generic;

/// <summary>
/// Connects providers (managers offering themselves) with clients (anything that needs them).
/// Every client hears of every provider through IClient.NewProviderAvailable, whichever of the
/// two registers first, then of its NewProviderFullyInstalled once the provider itself has heard
/// of all other providers; clients hear of removals through IClient.ProviderRemoved.
/// A provider that is also a client is registered as both by AddProvider.
/// Registration may change while clients are being told; each call only reaches clients and
/// providers still registered at that moment.
/// </summary>
public static class DepInjector
{
    private static readonly List<IProvider> _providers = new List<IProvider>();
    private static readonly List<IClient> _clients = new List<IClient>();

    // Providers that have been announced but not yet reported fully installed.
    private static readonly List<IProvider> _installing = new List<IProvider>();

    public static void AddProvider(IProvider provider)
    {
        if (provider == null || Contains(_providers, provider))
        {
            return;
        }

        _providers.Add(provider);
        _installing.Add(provider);

        // A provider that is also a client first hears of the providers already present, so it
        // has mapped its own dependencies before the others hear of it.
        if (provider is IClient providerAsClient && !Contains(_clients, providerAsClient))
        {
            _clients.Add(providerAsClient);
            TellClientOfExistingProviders(providerAsClient, provider);
        }

        foreach (var client in _clients.ToArray())
        {
            if (!IsRegistered(provider))
            {
                break;
            }
            if (IsLiveClient(client))
            {
                client.NewProviderAvailable(provider);
            }
        }

        Remove(_installing, provider);

        foreach (var client in _clients.ToArray())
        {
            if (!IsRegistered(provider))
            {
                break;
            }
            if (IsLiveClient(client))
            {
                client.NewProviderFullyInstalled(provider);
            }
        }
    }

    public static void AddClient(IClient client)
    {
        if (client == null || Contains(_clients, client))
        {
            return;
        }

        _clients.Add(client);
        TellClientOfExistingProviders(client, null);
    }

    /// <summary>
    /// Removes the provider (and its client registration, if it is one) and tells the remaining
    /// clients.
    /// </summary>
    public static void RemoveProvider(IProvider provider)
    {
        if (provider == null || !Remove(_providers, provider))
        {
            return;
        }

        Remove(_installing, provider);
        if (provider is IClient providerAsClient)
        {
            Remove(_clients, providerAsClient);
        }

        foreach (var client in _clients.ToArray())
        {
            if (IsLiveClient(client))
            {
                client.ProviderRemoved(provider);
            }
        }
    }

    /// <summary>
    /// The client hears of nothing after this.
    /// </summary>
    public static void RemoveClient(IClient client)
    {
        if (client != null)
        {
            Remove(_clients, client);
        }
    }

    /// <summary>
    /// Takes the object out both as provider and as client.
    /// </summary>
    public static void Remove<T>(T obj) where T : class
    {
        if (obj is IProvider provider)
        {
            RemoveProvider(provider);
        }
        if (obj is IClient client)
        {
            RemoveClient(client);
        }
    }

    /// <summary>
    /// Fills the field and returns true when the provider is a T; otherwise leaves the field alone.
    /// </summary>
    public static bool MapProvider<T>(this IProvider provider, ref T field) where T : class
    {
        if (provider is T typed)
        {
            field = typed;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Clears the field and returns true when it holds this provider.
    /// </summary>
    public static bool UnmapProvider<T>(this IProvider provider, ref T field) where T : class
    {
        if (provider != null && field != null && ReferenceEquals(field, provider))
        {
            field = null;
            return true;
        }
        return false;
    }

    private static void TellClientOfExistingProviders(IClient client, IProvider except)
    {
        var providers = _providers.ToArray();
        foreach (var provider in providers)
        {
            if (!Contains(_clients, client))
            {
                return;
            }
            if (provider != except && IsLiveProvider(provider))
            {
                client.NewProviderAvailable(provider);
            }
        }

        foreach (var provider in providers)
        {
            if (!Contains(_clients, client))
            {
                return;
            }
            // A provider still being announced reports its full installation to every client
            // itself, this one included.
            if (provider != except && IsLiveProvider(provider) && !Contains(_installing, provider))
            {
                client.NewProviderFullyInstalled(provider);
            }
        }
    }

    private static bool IsRegistered(IProvider provider)
    {
        return Contains(_providers, provider);
    }

    /// <summary>
    /// A Unity object destroyed without unregistering is dropped instead of being called.
    /// </summary>
    private static bool IsLiveClient(IClient client)
    {
        if (!Contains(_clients, client))
        {
            return false;
        }
        if (client is UnityEngine.Object unityObject && unityObject == null)
        {
            Remove(_clients, client);
            return false;
        }
        return true;
    }

    private static bool IsLiveProvider(IProvider provider)
    {
        if (!Contains(_providers, provider))
        {
            return false;
        }
        if (provider is UnityEngine.Object unityObject && unityObject == null)
        {
            Remove(_providers, provider);
            Remove(_installing, provider);
            return false;
        }
        return true;
    }

    // Registration goes by reference: Unity's equality treats every destroyed object as equal.
    private static bool Contains<T>(List<T> list, T item) where T : class
    {
        return IndexOf(list, item) >= 0;
    }

    private static bool Remove<T>(List<T> list, T item) where T : class
    {
        int index = IndexOf(list, item);
        if (index < 0)
        {
            return false;
        }
        list.RemoveAt(index);
        return true;
    }

    private static int IndexOf<T>(List<T> list, T item) where T : class
    {
        for (int i = 0; i < list.Count; ++i)
        {
            if (ReferenceEquals(list[i], item))
            {
                return i;
            }
        }
        return -1;
    }
}
