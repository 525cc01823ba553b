/*
 * Connects the game to the GOG Galaxy SDK as a Unity component and serves it through the
 * platform-services interface. Start loads or creates a persisted user ID, starts the SDK, checks
 * DLC, begins sign-in and registers the component with DepInjector. Update then pumps SDK
 * callbacks each frame, and the first auth result, success or failure, is final: it sets
 * _isUserSignedIn, picks the feature flag set and marks the platform initialized. Achievements,
 * rich presence, friend names, friend lists and avatars reach the SDK only while signed in;
 * otherwise callers see the generated offline ID saved in gog-uid.json.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Galaxy.Api;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace LansaLix
{
/// <summary>
/// LoadUserID in Start resolves its folder through Platform.SaveDir, so the active platform's save
/// directory must already be set up when Unity calls Start.
/// </summary>
public sealed class GogClientHades : MonoBehaviour, global::IProvider, IAchievementReceiver, IRichPresenceReceiver, IPlatformServices
{
    /// <summary>
    /// Signed-in IDs are this prefix followed by the decimal 64-bit Galaxy ID, so Galaxy ID 12345
    /// becomes "GOG-12345"; IsGogSignedInUserID and ConvertUserIDToGalaxyID depend on exactly this
    /// form.
    /// </summary>
    public const string GOG_ID_PREFIX           = "GOG-";
    /// <summary>
    /// Combined with the save directory's user ID folder in both LoadUserID and SaveUserID, so the
    /// two always read and write the same file.
    /// </summary>
    public const string GOG_USERID_FILENAME     = "gog-uid.json";
    /// <summary>
    /// Differs from GOG_ID_PREFIX in case and text, so offline IDs fail IsGogSignedInUserID and are
    /// never parsed as Galaxy IDs.
    /// </summary>
    public const string GOG_SIGNED_OUT_ID_PREFIX = "GogSignedOut-";

    /// <summary>
    /// Passed to the SDK's installed-DLC check in Start; the answer backs IsDlcInstalled for
    /// DLC.Hellforged.
    /// </summary>
    private const UInt64 _dlc1ProductId = 1365071865;

    /// <summary>
    /// Persisted with JsonUtility, so only these public fields round-trip. Once a Galaxy-based ID
    /// has been stored, it wins in GetID and GetDisplayName, even on later launches that never sign
    /// in.
    /// </summary>
    [Serializable]
    public class GogUserID
    {
        public string generatedID;          // Generated when we don't have an ID for users who are signed out
        public string generatedDisplayName; // Generated when we don't have an ID for users who are signed out
        public string lastKnownGogID;       // Retrieved if a user has previously signed in
        public string lastKnownGogDisplayName; // Retrieved if a user has previously signed in

        /// <summary>
        /// A new instance always has a fresh random offline ID and empty GOG fields, so GetID falls
        /// back to the generated ID; FromJsonOverwrite in LoadUserID later replaces these defaults
        /// with whatever the file holds.
        /// </summary>
        public GogUserID()
        {
            generatedID             = GOG_SIGNED_OUT_ID_PREFIX + Guid.NewGuid();
            generatedDisplayName    = "???";
            lastKnownGogID          = string.Empty;
            lastKnownGogDisplayName = string.Empty;
        }

        public bool HasGeneratedID()
        {
            return !string.IsNullOrEmpty(generatedID);
        }
        public bool HasLastKnownGogID()
        {
            return !string.IsNullOrEmpty(lastKnownGogID);
        }

        /// <summary>
        /// Decides which identity the rest of the game sees: the last known "GOG-" ID if one was
        /// ever stored, otherwise the generated one.
        /// </summary>
        public string GetID()
        {
            return HasLastKnownGogID() ? lastKnownGogID : generatedID;
        }
        public string GetDisplayName()
        {
            return HasLastKnownGogID() ? lastKnownGogDisplayName : generatedDisplayName;
        }

        /// <summary>
        /// Replaces the "???" placeholder with a name derived from the generated ID; LoadUserID
        /// calls this before reading the file, so a saved display name then overwrites it.
        /// </summary>
        public void SetGeneratedDisplayName()
        {
            generatedDisplayName = StreamSafeIdUtility.GetStreamSafeName(generatedID);
        }
    }

    // External Dependencies
    public event OnAvatarImageFound AvatarImageFound;
    public event OnPlayerIDChanged PlayerIDChanged;
    public event OnPlayerDisplayInfoChanged PlayerDisplayInfoChanged;
    public event OnPlayerSigningOut PlayerSigningOut;
    public event OnDlcOwnershipChanged DlcOwnershipChanged;

    /// <summary>
    /// Only chooses the save directory implementation; SDK setup happens later in Start.
    /// </summary>
    public void InitializePlatform()
    {
        _saveDir = Application.isEditor
            ? new SaveDirEditor(AppManager.EnvironmentConfig.Environment)
            : new SaveDirGog(AppManager.EnvironmentConfig.Environment);
    }

    /// <summary>
    /// If any Galaxy call throws GalaxyInstance.Error, _gogSdkInitialized stays false, so Update
    /// never pumps the SDK and the component is not registered with DepInjector. The user ID loaded
    /// just before is still served.
    /// </summary>
    private void Start()
    {
        try
        {
            // Runs first, so an ID object exists before any auth callback writes lastKnownGogID
            // into it and saves it.
            LoadUserID();

            GalaxyInstance.Init(new InitParams(_clientID, _clientSecret));
            // Read once at startup; nothing in this class checks DLC ownership again.
            _hasDlc1 = GalaxyInstance.Apps().IsDlcInstalled(_dlc1ProductId);
            // The listener reports auth changes to GogAuthStateChanged and is disposed in
            // OnDisable.
            _authListener = new GogAuthListener(GogAuthStateChanged);
            // Sign-in finishes asynchronously; its result arrives through the listener once Update
            // starts calling ProcessData.
            GalaxyInstance.User().SignInGalaxy();

            // Set only after every call above has succeeded; Update checks it before touching the
            // SDK.
            _gogSdkInitialized = true;

            DepInjector.AddProvider(this);
        }
        catch (GalaxyInstance.Error ex)
        {
            Log.Error(LogGroups.Network, "Failed to initialize GOG Galaxy: Error = " + ex);
        }
    }

    private void OnDisable()
    {
        _authListener.Dispose();
    }

    private void OnDestroy()
    {
        GalaxyInstance.Shutdown(true);
    }

    /// <summary>
    /// Exceptions from ProcessData are logged, not rethrown, so a failing frame does not stop later
    /// frames from pumping callbacks.
    /// </summary>
    private void Update()
    {
        if (!_gogSdkInitialized) { return; }

        try
        {
            GalaxyInstance.ProcessData();
        }
        catch (Exception ex)
        {
            LogException(ex);
        }
    }

    public void UpdatePlatform() { }

    /// <summary>
    /// Ignored while not signed in, so nothing earned offline is recorded here.
    /// StoreStatsAndAchievements pushes the change once it has been set.
    /// </summary>
    public void FireAchievement(AchievementManager.AchievementPlatformKey key)
    {
        if (!_isUserSignedIn) { return; }

        try
        {
            GalaxyInstance.Stats().SetAchievement(key.sKey);
            GalaxyInstance.Stats().StoreStatsAndAchievements();
            return;
        }
        catch (Exception ex)
        {
            LogException(ex);
            return;
        }
    }

    /// <summary>
    /// Only the one-line description is published, under the "status" key.
    /// </summary>
    public void UpdatePresence(RichPresenceManager.RichPresenceData data)
    {
        if (!_isUserSignedIn) { return; }

        try
        {
            GalaxyInstance.Friends().SetRichPresence("status", data.oneLineDescription);
            return;
        }
        catch (Exception ex)
        {
            LogException(ex);
            return;
        }
    }

    public string GetPlatformName()
    {
        return Application.isEditor
            ? "EditorGOG"
            : "GOG";
    }
    public string GetAuthorizationPlatformName()
    {
        return GetPlatformName();
    }

    public ISaveDataFileSystem SaveDataFileSystem    => _saveFileSystem;
    public IMultiplayerActivity MultiplayerActivity => _multiplayerActivity;
    public ISaveDir SaveDir => _saveDir;

    /// <summary>
    /// Both return the flag that the first auth callback sets, whatever its outcome. Until sign-in
    /// resolves they report not ready.
    /// </summary>
    public bool PlatformIsInitialized()             { return _hasDoneInitialAuth; } // Wait until we've either signed in or failed to do so
    public bool PlatformHasEverTriedToInitialize() { return _hasDoneInitialAuth; } // Wait until we've either signed in or failed to do so

    /// <summary>
    /// Tests _features, which starts as the signed-in set and is replaced by SetUserAsSignedIn or
    /// SetUserAsSignedOut. For example, Friends stops being reported once a failed sign-in swaps in
    /// FeaturesSignedOut.
    /// </summary>
    public bool SupportsFeature(PlatformFeature feature)
    {
        return _features.HasFlag(feature);
    }

    /// <summary>
    /// An ID always exists because the GogUserID constructor generates one, even without a sign-in.
    /// </summary>
    public bool HasPlayerID()
    {
        return true;
    }

    public string GetPlayerUniquePlatformID()
    {
        return _userID.GetID();
    }

    /// <summary>
    /// Always the generated offline ID, even when GetPlayerUniquePlatformID returns a "GOG-" ID.
    /// </summary>
    public string GetAlternatePlayerUniquePlatformID()
    {
        return _userID.generatedID;
    }

    public string GetPlayerDisplayName()
    {
        return _userID.GetDisplayName();
    }

    public void ShowAcquirePlayerIdDialog(ScreenManager screenManager, Action callbackUserAcquired)
    {
        throw new NotSupportedException();
    }

    public Action ReturnToMainMenu { set { } }

    public void CheatClearPlayerID() { }

    public IRunHistoryData CreateEmptyRunHistory() { return new RunHistoryDataSqlite(); }
    public bool HasFixedResolution() { return false; }
    public bool HasFixedGraphicsQuality() { return false; }
    public GraphicsSettingsManager.GraphicsQuality GetGraphicsQuality() { return GraphicsSettingsManager.GraphicsQuality.CreateDefault(); }

    public bool ShouldHighlightPlayerInMultiplayer(string platformId) { return false; }

    public bool OpenUserInfo(string userID) { return false; }
    public CrossScenePrefabList.PlatformRestrictions GetPlatformRestrictionsAllowed()
    {
        return CrossScenePrefabList.PlatformRestrictions.StandaloneDesktop;
    }

    public bool IsSuppressingFileIOErrors() { return false; }

    public InputDeviceType GetInitialInputDeviceType() { return InputDeviceType.Mouse; }

    public PreferencesManager.UIScaleMode GetInitialUIScaleMode() { return PreferencesManager.UIScaleMode.Default; }

    public void IsNetworkOffline(bool wasExplicitUserAction, Action<bool> callback)
    {
        callback?.Invoke(false);
    }

    public bool TryShowVirtualKeyboard(string fieldTitle, string fieldDescription, string existingText, Action<string> callback)
    {
        return false;
    }
    public bool HasPlayerSignedOut() { return false; }

    public void GetDisplayNamesFromPlatformIDs(string[] platformIds, Action<bool, Dictionary<string, string>> onComplete) { }

    public string GetDlcRuntimePath(DLC dlc)
    {
        // DLC are not installed on GOG - so we rely on being able to stream from the CDN. As such, we pretend
        // that the DLC are always available locally (so the game doesn't try to download it to the device).
        return Addressables.RuntimePath;
    }
    public bool IsDlcAvailableToBuy(DLC dlc) { return true; }
    public bool TryShowDlcInfo(DLC dlc) { return false; }

    /// <summary>
    /// The player's own ID is answered from the stored name, so it works while signed out. Other
    /// IDs need a sign-in and are converted to Galaxy IDs; a non-numeric or null ID throws there,
    /// is logged, and yields an empty string.
    /// </summary>
    public string GetDisplayNameFromFriendPlatformID(string friendUserID)
    {
        try
        {
            if (friendUserID == this.GetPlayerUniquePlatformID())
            {
                return this.GetPlayerDisplayName();
            }
            else if (_isUserSignedIn)
            {
                return GalaxyInstance.Friends().GetFriendPersonaName(ConvertUserIDToGalaxyID(friendUserID));
            }
        }
        catch (Exception ex)
        {
            LogException(ex);
        }
        return string.Empty;
    }

    public bool ShouldSendAnalytics()
    {
        return true;
    }

    /// <summary>
    /// An ineligible ID or empty URL is skipped, and processing continues with the remaining IDs.
    /// </summary>
    public void RequestAvatarImageForUsers(string[] platformIds, PlatformAvatarImageSize size)
    {
        foreach (var id in platformIds)
        {
            // The flag does not change during the loop, so when signed out no IDs are processed at
            // all.
            if (!_isUserSignedIn) { break; }
            // Generated offline IDs have no Galaxy account; skipping them also keeps
            // ConvertUserIDToGalaxyID from trying to parse them.
            if(!IsGogSignedInUserID(id)) { continue; }

            string url = null;
            GalaxyID galaxyID = ConvertUserIDToGalaxyID(id);
            try
            {
                // Any size other than Small or Medium falls to the large avatar.
                switch (size)
                {
                    case PlatformAvatarImageSize.Small:
                        url = GalaxyInstance.Friends().GetFriendAvatarUrl(galaxyID, AvatarType.AVATAR_TYPE_SMALL);
                        break;
                    case PlatformAvatarImageSize.Medium:
                        url = GalaxyInstance.Friends().GetFriendAvatarUrl(galaxyID, AvatarType.AVATAR_TYPE_MEDIUM);
                        break;
                    default:
                        url = GalaxyInstance.Friends().GetFriendAvatarUrl(galaxyID, AvatarType.AVATAR_TYPE_LARGE);
                        break;
                }
            }
            catch (Exception ex)
            {
                LogException(ex);
            }

            // Also covers an SDK exception above, because url then stays null.
            if (string.IsNullOrEmpty(url)) { continue; }

            // Each eligible ID gets its own coroutine, so AvatarImageFound fires once per
            // successful download in completion order, not input order.
            StartCoroutine(DownloadAvatarTexture(id, url));
        }
    }

    public bool IsModSupportEnabled()
    {
        return false;
    }

    public Task<PermissionCheckResult> IsMultiplayerAllowed()
    {
        return Task.FromResult(new PermissionCheckResult(){HasPrivilege = true});
    }
    public Task<PermissionCheckResult> IsCrossPlayAllowed(bool a)
    {
        return Task.FromResult(new PermissionCheckResult(){HasPrivilege = true});
    }

    public bool AreAnyModsNonCosmetic()
    {
        return false;
    }

    public bool AreModsOnline()
    {
        return false;
    }

    /// <summary>
    /// Only Hellforged can report as installed, and only if the SDK reported it at startup.
    /// </summary>
    public bool IsDlcInstalled(DLC dlc)
    {
        // Only support Hellforged DLC
        return dlc == DLC.Hellforged && _hasDlc1;
    }

    public string GetAuthenticationToken()
    {
        // GOG has no authentication token
        return null;
    }

    /// <summary>
    /// onFailure is invoked at once and onSuccess never is.
    /// </summary>
    public void GetAuthSessionTicket(Action<string> onSuccess, Action<string> onFailure = null)
    {
        // GOG has no session auth ticket either
        onFailure?.Invoke("GOG has no session auth ticket");
    }

    /// <summary>
    /// Returns an empty array when signed out. Otherwise it returns the player's own ID first when
    /// includeSelf is set, then friends in SDK index order, all as "GOG-&lt;number&gt;"; SDK
    /// exceptions are not caught here.
    /// </summary>
    public string[] GetFriendPlatformIDs(bool includeSelf = true)
    {
        List<string> ids = new List<string>();
        if (!_isUserSignedIn)
            return ids.ToArray();
        if (includeSelf)
            ids.Add(ConvertGalaxyIDToUserID(GalaxyInstance.User().GetGalaxyID()));
        uint count = GalaxyInstance.Friends().GetFriendCount();
        for (uint i = 0; i < count; i++)
            ids.Add(ConvertGalaxyIDToUserID(GalaxyInstance.Friends().GetFriendByIndex(i)));
        return ids.ToArray();
    }

    /// <summary>
    /// Waits for the request, then either logs the error or raises AvatarImageFound with the
    /// platform ID passed in by RequestAvatarImageForUsers.
    /// </summary>
    private IEnumerator DownloadAvatarTexture(string platformId, string url)
    {
        UnityWebRequest webRequest = UnityWebRequestTexture.GetTexture(url);
        yield return webRequest.SendWebRequest();
        if (webRequest.isNetworkError || webRequest.isHttpError)
        {
            Log.Error(LogGroups.Network, "Failed to download GOG avatar. Reason: " + webRequest.error);
        }
        else
        {
            var avatarTexture = DownloadHandlerTexture.GetContent(webRequest);
            AvatarImageFound?.Invoke(platformId, avatarTexture);
        }
    }

    /// <summary>
    /// Checks only the prefix, so "GOG-abc" passes here and then fails to parse in
    /// ConvertUserIDToGalaxyID.
    /// </summary>
    private static bool IsGogSignedInUserID(String userID)
    {
        return userID.StartsWith(GOG_ID_PREFIX);
    }
    private static string ConvertGalaxyIDToUserID(GalaxyID galaxyID)
    {
        // For example, Galaxy ID 12345 becomes "GOG-12345".
        return $"{GOG_ID_PREFIX}{galaxyID.ToUint64().ToString()}";
    }
    private static GalaxyID ConvertUserIDToGalaxyID(string userID)
    {
        // The inverse of ConvertGalaxyIDToUserID: it drops the four-character prefix and parses
        // the rest, so "GOG-12345" gives 12345. A non-numeric or out-of-range remainder throws.
        return new GalaxyID(UInt64.Parse(userID.Substring(GOG_ID_PREFIX.Length)));
    }

    // Private
    private string              _clientID     = "YOUR_GOG_CLIENT_ID";
    private string              _clientSecret = "YOUR_GOG_CLIENT_SECRET";
    /// <summary>
    /// True only once every SDK call in Start has succeeded; Update depends on it.
    /// </summary>
    private bool                _gogSdkInitialized;
    /// <summary>
    /// Set once by whichever auth outcome arrives first. Both handlers return early after that, so
    /// later auth changes are ignored.
    /// </summary>
    private bool                _hasDoneInitialAuth;
    /// <summary>
    /// Gates every SDK call that needs an account; only SetUserAsSignedIn sets it to true.
    /// </summary>
    private bool                _isUserSignedIn;
    private GogAuthListener     _authListener;
    private ISaveDir            _saveDir;
    private SaveDataFileSystemPC            _saveFileSystem    = new SaveDataFileSystemPC();
    private MultiplayerActivityStub         _multiplayerActivity = new MultiplayerActivityStub();
    /// <summary>
    /// LoadUserID replaces this, but the initializer keeps the field non-null before Start runs.
    /// </summary>
    private GogUserID           _userID             = new GogUserID();
    private bool                _hasDlc1;
    /// <summary>
    /// The starting set equals the signed-in set, so Friends is reported before auth resolves.
    /// </summary>
    private PlatformFeature     _features           = PlatformFeature.Friends |
                                                      PlatformFeature.DeepLinks |
                                                      PlatformFeature.BackupFiles |
                                                      PlatformFeature.UploadFileCache |
                                                      PlatformFeature.QuitGame |
                                                      PlatformFeature.KeyRemapping |
                                                      PlatformFeature.MouseAndKeyboard |
                                                      PlatformFeature.GenerateDeepLinks |
                                                      PlatformFeature.DiscordRedirect |
                                                      PlatformFeature.PatchNotes |
                                                      PlatformFeature.PlaceholderAvatars;
    private const PlatformFeature Features          = PlatformFeature.Friends |
                                                      PlatformFeature.DeepLinks |
                                                      PlatformFeature.BackupFiles |
                                                      PlatformFeature.UploadFileCache |
                                                      PlatformFeature.QuitGame |
                                                      PlatformFeature.KeyRemapping |
                                                      PlatformFeature.MouseAndKeyboard |
                                                      PlatformFeature.GenerateDeepLinks |
                                                      PlatformFeature.DiscordRedirect |
                                                      PlatformFeature.PatchNotes |
                                                      PlatformFeature.PlaceholderAvatars;
    /// <summary>
    /// Compared with the signed-in set, this drops Friends and adds ManualConfigFiles.
    /// </summary>
    private const PlatformFeature FeaturesSignedOut = PlatformFeature.DeepLinks |
                                                      PlatformFeature.BackupFiles |
                                                      PlatformFeature.UploadFileCache |
                                                      PlatformFeature.QuitGame |
                                                      PlatformFeature.KeyRemapping |
                                                      PlatformFeature.MouseAndKeyboard |
                                                      PlatformFeature.ManualConfigFiles |
                                                      PlatformFeature.GenerateDeepLinks |
                                                      PlatformFeature.DiscordRedirect |
                                                      PlatformFeature.PatchNotes |
                                                      PlatformFeature.PlaceholderAvatars;

    /// <summary>
    /// Any state other than SignedIn, Failed or Lost has no effect.
    /// </summary>
    private void GogAuthStateChanged(GogAuthListener.AuthState authState)
    {
        switch( authState )
        {
            case GogAuthListener.AuthState.SignedIn:
                SetUserAsSignedIn();
                break;
            case GogAuthListener.AuthState.Failed:
            case GogAuthListener.AuthState.Lost:
                SetUserAsSignedOut(authState);
                break;
        }
    }

    private void SetUserAsSignedIn()
    {
        // Only the first auth result counts, so a sign-in after a failure or a repeated callback
        // is ignored.
        if( _hasDoneInitialAuth ) { return; }

        Log.Debug(LogGroups.Network, "GOG State. Signed in: {0}. Logged On: {1}. Galaxy ID: {2}",
                  GalaxyInstance.User().SignedIn(),
                  GalaxyInstance.User().IsLoggedOn(),
                  GalaxyInstance.User().GetGalaxyID().ToUint64());
        _isUserSignedIn = true;

        // Store the GOG ID
        _hasDoneInitialAuth = true;
        // Saved right away, so later launches that never sign in still report this GOG identity
        // through GetID.
        _userID.lastKnownGogID          = ConvertGalaxyIDToUserID(GalaxyInstance.User().GetGalaxyID());
        _userID.lastKnownGogDisplayName = GalaxyInstance.Friends().GetPersonaName();
        SaveUserID();

        _features = PlatformFeature.Friends |
                    PlatformFeature.DeepLinks |
                    PlatformFeature.BackupFiles |
                    PlatformFeature.UploadFileCache |
                    PlatformFeature.QuitGame |
                    PlatformFeature.KeyRemapping |
                    PlatformFeature.MouseAndKeyboard |
                    PlatformFeature.GenerateDeepLinks |
                    PlatformFeature.DiscordRedirect |
                    PlatformFeature.PatchNotes |
                    PlatformFeature.PlaceholderAvatars;

        // Let listeners know that we're logged in
        PlayerIDChanged?.Invoke();

        // Begin getting achievement info immediately. Don't need to wait for a callback.
        try
        {
            // A failure here is only logged; the signed-in state set above stays in place.
            GalaxyInstance.Stats().RequestUserStatsAndAchievements();
        }
        catch(Exception ex)
        {
            LogException(ex);
        }
     }

    private void SetUserAsSignedOut(GogAuthListener.AuthState authState)
    {
        // Follows the same one-shot rule as SetUserAsSignedIn, so losing the connection after a
        // successful sign-in keeps the signed-in state and flags.
        if( _hasDoneInitialAuth ) { return; }

        if (!_hasDoneInitialAuth)
        {
            Log.Warning(LogGroups.Network, "Unable to authenticate with GOG. Giving up. State: " + authState);
        }

        // No event is raised here, so listeners learn of this outcome only by polling
        // PlatformIsInitialized.
        _isUserSignedIn = false;
        _hasDoneInitialAuth = true;
        _features = FeaturesSignedOut;
    }

    /// <summary>
    /// Uses blocking waits on the async file system because it runs inside Start. A missing file
    /// leaves the fresh generated ID, which is saved at once so the same offline ID comes back next
    /// launch. If reading or parsing throws, loadedFromFile stays false and the file is rewritten
    /// from the current _userID.
    /// </summary>
    private void LoadUserID()
    {
        _userID = new GogUserID();
        _userID.SetGeneratedDisplayName();

        bool loadedFromFile = false;

        try
        {
            var path = Path.Combine(Platform.SaveDir.GetUserIdFileDirectory(), GOG_USERID_FILENAME);
            if (TaskUtil.WaitForResult<bool>(_saveFileSystem.FileExists(path)))
            {
                JsonUtility.FromJsonOverwrite(TaskUtil.WaitForResult<string>(_saveFileSystem.ReadAllText(path)), _userID);
                loadedFromFile = true;
            }
        }
        catch (Exception ex)
        {
            Log.Error(LogGroups.Network, string.Format("{0}\n{1}", ex, ex.StackTrace));
        }

        // We failed to load one from a file - generate one.
        if (!loadedFromFile)
        {
            SaveUserID();
            Log.Debug(LogGroups.Network, "Assigning GOG signed out ID: " + _userID.generatedID);
        }

        Log.Debug(LogGroups.Network, "Loaded GOG user ID: generatedID [" + _userID.generatedID + "], lastKnownGogID [" + _userID.lastKnownGogID + "]");
    }

    /// <summary>
    /// Makes sure the folder exists before writing and blocks until both steps finish. Errors are
    /// only logged, and the in-memory ID stays usable.
    /// </summary>
    private void SaveUserID()
    {
        try
        {
            var filename = Path.Combine(Platform.SaveDir.GetUserIdFileDirectory(), GOG_USERID_FILENAME);
            _saveFileSystem.DirectoryCreate(Path.GetDirectoryName(filename)).Wait();
            string userString = JsonUtility.ToJson(_userID);
            _saveFileSystem.WriteAllText(filename, userString).Wait();
        }
        catch (Exception ex)
        {
            LogException(ex);
        }
    }

    private void LogException(Exception ex)
    {
        // Adds the current player ID and sign-in flag to each logged SDK error.
        Log.Error(LogGroups.Network, $"{ex.GetType().FullName}: {ex.Message}\nGOG: {GetPlayerUniquePlatformID()} (signedin {_isUserSignedIn})\n{ex.StackTrace}");
    }
}
}
