/*
 * Defines serializable payload types for analytics events, all derived from the PostHog base type,
 * and a MonoBehaviour that brings analytics up once its dependencies are ready. Every payload
 * except the game-boot one inherits the run, class, battle and DLC fields of the common type. The
 * manager registers with the dependency injector in Start, gets the save manager and platform
 * services through NewProviderAvailable, and polls TryToInitialize each Update until
 * ReadyToInitialize passes. Initialization builds the user from the platform ID, picks either a
 * PostHog provider or the no-op provider, then requests an API authorization token, with a
 * platform session ticket when one is available. A player ID change tears analytics down and
 * rebuilds it for the new user.
 */
using System.Collections.Generic;
using DG.Tweening;
using LansaLix;
using LansaLix.Analytics;
using LansaLix.Logging;
using UnityEngine;

[System.Serializable]
public class AnalyticsPropertiesGameBoot : AnalyticsPropertiesBasePostHog
{
    public string Platform;
}

[System.Serializable]
public class AnalyticsPropertiesCommon : AnalyticsPropertiesBasePostHog
{
    public string RunID;
    public string RunType;

    public string Class;
    public string SubClass;
    public int ClassLevel;
    public int SubClassLevel;
    public int ClassChampionIndex;
    public int SubClassChampionIndex;

    public int BattleIndex;
    public int AscensionLevel;
    public List<string> EnabledDlcs;
}

[System.Serializable]
public class AnalyticsPropertiesRunStart : AnalyticsPropertiesCommon
{
    public List<string> Covenants;
    public List<string> Mutators;
}

[System.Serializable]
public class AnalyticsPropertiesRunEnd : AnalyticsPropertiesCommon
{
    public int HP;
    public int Score;

    public string ReasonEnded;
    public string BattleName;
    public double RunTime;
    public bool InBattle;
    public int CrystalCount;

    public List<string> Deck;
    public List<string> Blessings;
}

[System.Serializable]
public class AnalyticsPropertiesBattle : AnalyticsPropertiesCommon
{
    public int HP;
    public string BattleName;
    public string BattleBossVariant;

    public string TrialName;
    public bool TrialEnabled;
    public int CrystalCount;
}

/// <summary>
/// Extends the battle payload, so a battle-end event also carries HP, battle name, boss variant,
/// trial data and the common fields.
/// </summary>
[System.Serializable]
public class AnalyticsPropertiesBattleEnd : AnalyticsPropertiesBattle
{
    public string ReasonEnded;
    public double BattleTime;
}


[System.Serializable]
public class AnalyticsPropertiesCardPick : AnalyticsPropertiesCommon
{
    public string CardChosen;
    public string Card1;
    public string Card2;
    public string Card3;
}

[System.Serializable]
public class AnalyticsPropertiesChampionUpgrade : AnalyticsPropertiesCommon
{
    public string UpgradeChosen;
    public string Upgrade1;
    public string Upgrade2;
}

[System.Serializable]
public class AnalyticsPropertiesPurgeCard : AnalyticsPropertiesCommon
{
    public string CardPurged;
}

[System.Serializable]
public class AnalyticsPropertiesSynthesisPurgeCard : AnalyticsPropertiesCommon
{
    public string CardPurged;
}

[System.Serializable]
public class AnalyticsPropertiesCardDuplication : AnalyticsPropertiesCommon
{
    public string CardDuplicated;
}

[System.Serializable]
public class AnalyticsPropertiesHealthPick : AnalyticsPropertiesCommon
{
    public string HealthRewardDetail;
}

[System.Serializable]
public class AnalyticsPropertiesGoldPactPick : AnalyticsPropertiesCommon
{
    public int Amount;
    public int ObtainedCrystals;
}

[System.Serializable]
public class AnalyticsPropertiesBlessingPactPick : AnalyticsPropertiesCommon
{
    public int ObtainedCrystals;
}

[System.Serializable]
public class AnalyticsPropertiesBlessingPick : AnalyticsPropertiesCommon
{
    public string BlessingChosen;
    public string Blessing1;
    public string Blessing2;
    public string Blessing3;
}

[System.Serializable]
public class AnalyticsPropertiesCardUpgrade : AnalyticsPropertiesCommon
{
    public string CardUpgraded;
    public string Upgrade;
}

[System.Serializable]
public class AnalyticsPropertiesMerchantPurchase : AnalyticsPropertiesCommon
{
    public string TypeBought;
    public int PricePayed;
    public int ObtainedCrystals;
    public int NumTimesBought;
    public string ItemBought;
    public string CardUpgraded;
}

[System.Serializable]
public class AnalyticsPropertiesMapChoice : AnalyticsPropertiesCommon
{
    public string MapChoiceChosen;

    /// <summary>
    /// Each side of a map choice has four reward slots, stored as separate fields rather than a
    /// list.
    /// </summary>
    public string LeftMapChoiceReward1;
    public string LeftMapChoiceReward2;
    public string LeftMapChoiceReward3;
    public string LeftMapChoiceReward4;

    public string RightMapChoiceReward1;
    public string RightMapChoiceReward2;
    public string RightMapChoiceReward3;
    public string RightMapChoiceReward4;
}

[System.Serializable]
public class AnalyticsPropertiesStoryEventStart : AnalyticsPropertiesCommon
{
    public string StoryEvent;
}

[System.Serializable]
public class AnalyticsPropertiesStoryChoice : AnalyticsPropertiesCommon
{
    public string StoryEvent;
    public string ChoiceText;
}

[System.Serializable]
public class AnalyticsPropertiesCovenantUnlock : AnalyticsPropertiesCommon
{
    public int CovenantUnlocked;
}

[System.Serializable]
public class AnalyticsPropertiesClassUnlock : AnalyticsPropertiesCommon
{
    public string ClassUnlocked;
}
[System.Serializable]
public class AnalyticsPropertiesClassLevelUp : AnalyticsPropertiesCommon
{
    public string ClassLeveled;
    public int NewClassLevel;
}

public class AnalyticsManager : MonoBehaviour, IClient
{
    /// <summary>
    /// Static so other code can read them without a reference to the manager; both are overwritten
    /// on each initialization, and User is also reset on uninitialization.
    /// </summary>
    public static ApiAuthorizationData ApiAuthorizationData { get; private set; }
    public static AnalyticsUser         User        { get; private set; }
    
    private SaveManager               _saveManager;
    private IPlatformServices _platformServices;
    /// <summary>
    /// Separate from Analytics.Initialized: it becomes true even when the no-op provider is chosen,
    /// and it stops initialization from running again every frame.
    /// </summary>
    private bool                      _initialized;

    private void Start()
    {
        AppManager.LogManagerStartBegin(GetType());
        // Subscribed before registering with the injector and removed in OnDestroy, so an ID
        // change during the manager's lifetime always triggers a rebuild.
        AppManager.PlatformServices.PlayerIDChanged += HandleUserIdChanged;
        DepInjector.AddClient(this);
        AppManager.LogManagerStartEnd(GetType());
    }

    private void OnDestroy()
    {
        AppManager.PlatformServices.PlayerIDChanged -= HandleUserIdChanged;
        DepInjector.RemoveClient(this);
        Analytics.Shutdown();
    }

    private void Update()
    {
        AppManager.LogManagerUpdate(GetType());
        // Initialization is polled each frame because its dependencies arrive asynchronously; once
        // _initialized is true the check short-circuits.
        TryToInitialize();
        Analytics.Update();
        AppManager.LogManagerUpdate(GetType(), "2");

    }

    public void NewProviderAvailable(IProvider newProvider)
    {
        // The fields are passed by reference so the injector can assign them; until both are set
        // ReadyToInitialize keeps returning false.
        DepInjector.MapProvider(newProvider, ref _saveManager);
        DepInjector.MapProvider(newProvider, ref _platformServices);
    }

    public void NewProviderFullyInstalled(IProvider newProvider) { }
    public void ProviderRemoved(IProvider removeProvider)        { }

    private bool ReadyToInitialize()
    {
        // Blocks only when analytics is initialized and not in the none state; the no-op state
        // left by uninitialization lets a rebuild through.
        if (!Analytics.IsNone() && Analytics.Initialized)
            return false;

        if (_saveManager == null)
            return false;
        
        if (_platformServices == null)
            return false;

        // The platform must have attempted its own setup and must supply a player ID, because the
        // analytics user ID is taken from it.
        if (!_platformServices.PlatformHasEverTriedToInitialize())
            return false;

        return _platformServices.HasPlayerID();
    }

    private void TryToInitialize()
    {
        // If readiness fails, nothing is set and the next Update tries again.
        if (!_initialized && ReadyToInitialize())
        {
            InitializeAnalytics();
            InitializeApiAuthorization();

            _initialized = true;
        }
    }

    /// <summary>
    /// Only analytics is reset; ApiAuthorizationData stays as it was until the next initialization
    /// replaces it.
    /// </summary>
    private void TryToUnInitialize()
    {
        if (_initialized)
        {
            UnInitializeAnalytics();

            _initialized = false;
        }
    }

    private void HandleUserIdChanged()
    {
        // Teardown must come first so _initialized is false; otherwise TryToInitialize would skip.
        // If the new ID is not ready yet, Update retries later.
        TryToUnInitialize();
        TryToInitialize();
    }

    private void InitializeAnalytics()
    {
        // User must be set here, before the provider and before GetAuthorizationToken, which reads
        // User.UserId.
        User = new AnalyticsUser(
            _platformServices.GetPlayerUniquePlatformID(),
            _platformServices.GetPlayerDisplayName());
        Log.Verbose(LogGroups.Analytics, $"Analytics Init: User Id: {User.UserId}, User name: {User.FriendlyName}");

        // The build number is attached as a GameVersion property and passed to the real provider's
        // initialization only.
        var props = new AnalyticsProps
        {
            {"GameVersion", new AnalyticsValueString(AppManager.BuildNumber)}
        };
        // Falls back to the no-op provider when no API key is configured or tracking is excluded,
        // for example with mod support enabled.
        if (string.IsNullOrEmpty(AppManager.EnvironmentConfig.PostHogApiKey) || 
            !IncludeAnalyticsTracking())
        {
            Analytics.InitNone();
        }
        else
        {
            Analytics.Init(
                new AnalyticsProviderPostHog(AppManager.EnvironmentConfig.PostHogEndpoint, AppManager.EnvironmentConfig.PostHogApiKey, User.UserId),
                new AnalyticsEventFactoryPostHog(), 
                props);
        }
    }

    /// <summary>
    /// Pauses analytics from tracking
    /// </summary>
    private void UnInitializeAnalytics()
    {
        // A default AnalyticsUser has null UserId and FriendlyName.
        User = new AnalyticsUser();
        Analytics.InitNone();
    }

    private void InitializeApiAuthorization()
    {
        AppManager.LogBlackScreenTrace(ScreenName.Loading, "AnalyticsManager.InitializeApiAuthorization");

        if (_platformServices.SupportsFeature(PlatformFeature.AuthTickets))
        {
            AppManager.LogBlackScreenTrace(ScreenName.Loading, "AnalyticsManager.InitializeApiAuthorization 2");
            // The token request runs inside the ticket callbacks, so it waits for the ticket; on
            // failure it still requests a token without one, so authorization goes ahead either
            // way.
            _platformServices.GetAuthSessionTicket(
                (encodedTicket) => 
                {
                    GetAuthorizationToken(encodedTicket);
                },
                (result) =>
                {
                    Log.Error(LogGroups.Network,
                        $"Getting session auth ticket failed: {result}! Requesting auth token without session auth ticket.");
                    GetAuthorizationToken();
                });
        }
        else
        {
            AppManager.LogBlackScreenTrace(ScreenName.Loading, "AnalyticsManager.InitializeApiAuthorization 3");
            GetAuthorizationToken();
        }
        // Can be logged before either ticket callback has run, since the ticket request completes
        // through its callbacks.
        AppManager.LogBlackScreenTrace(ScreenName.Loading, "AnalyticsManager.InitializeApiAuthorization 4");
    }

    private void GetAuthorizationToken(string sessionTicket = null)
    {
        AppManager.LogBlackScreenTrace(ScreenName.Loading, "AnalyticsManager.GetAuthorizationToken");
        // Rebuilt on every call; sessionTicket stays null when the platform has no ticket or the
        // ticket request failed.
        ApiAuthorizationData = new ApiAuthorizationData(
            _platformServices.GetAuthorizationPlatformName(),
            User.UserId,
            null,
            null,
            sessionTicket,
            AppManager.BuildNumber);

        // Only a success callback is given; on success the token is stored on the network caller
        // for later requests.
        HadesNetworkCaller.GetAuthorizationToken(
            ApiAuthorizationData,
            (apiTokenData) =>
            {
                HadesNetworkCaller.SetAuthorizationToken(apiTokenData.GetToken());
            });
        AppManager.LogBlackScreenTrace(ScreenName.Loading, "AnalyticsManager.GetAuthorizationToken 2");
    }

    private bool IncludeAnalyticsTracking()
    {
        // Mod support overrides the platform setting: tracking is off whenever mods are enabled,
        // whatever ShouldSendAnalytics returns.
        if (_platformServices.IsModSupportEnabled())
        {
            return false;
        }

        return _platformServices.ShouldSendAnalytics();
    }
}

/// <summary>
/// Immutable pair of ID and display name; the default value serves as the empty user after
/// uninitialization.
/// </summary>
public struct AnalyticsUser
{
    public string UserId { get; }
    public string FriendlyName { get; }

    public AnalyticsUser(string userId, string friendlyName)
    {
        UserId = userId;
        FriendlyName = friendlyName;
    }
}
