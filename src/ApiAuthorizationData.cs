/*
 * Holds the fields that authorize an API request: the API key, scope, platform, platform user id,
 * session ticket and build version. They are set once through the constructor and kept as private
 * serialized fields. Scope, platform, user id and ticket are read back through getters.
 */
using UnityEngine;

public class ApiAuthorizationData
{
    [SerializeField]
    private string apiKey;

    [SerializeField]
    private string scope;

    [SerializeField]
    private string platform;

    [SerializeField]
    private string platformUserId;

    [SerializeField]
    private string sessionTicket;

    [SerializeField]
    private string buildVersion;
    
    private const string ApiScopeGame = "game";

    public string GetScope()
    {
        return scope;
    }

    public string GetPlatform()
    {
        return platform;
    }

    public string GetPlatformUserId()
    {
        return platformUserId;
    }

    public string GetSessionTicket()
    {
        return sessionTicket;
    }

    public ApiAuthorizationData(string platform, string platformUserId, string scope = null, string apiKey = null, string sessionTicket = null, string buildVersion = null)
    {
        this.apiKey = apiKey;
        // A null or omitted scope becomes "game".
        this.scope = scope ?? ApiScopeGame;
        this.platform = platform;
        this.platformUserId = platformUserId;
        this.sessionTicket = sessionTicket;
        this.buildVersion = buildVersion;
    }
}
