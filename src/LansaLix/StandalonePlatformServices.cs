/*
 * Provides platform services for builds without a store SDK: a locally persisted random player ID,
 * a fixed feature set and fixed answers for friends, DLC, mods and permissions. InitializePlatform
 * picks the save directory, loads or creates the ID in standalone-uid.txt, then registers with
 * DepInjector, so it must run before the ID or SaveDir is read. Subclasses can override the
 * features, the ID, the platform name and a few queries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using LansaLix.Logging;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace LansaLix
{
public class StandalonePlatformServices : IPlatformServices, global::IProvider
{
    // External Dependencies
    public event OnAvatarImageFound AvatarImageFound;
    public event OnPlayerIDChanged PlayerIDChanged;
    public event OnPlayerDisplayInfoChanged PlayerDisplayInfoChanged;
    public event OnPlayerSigningOut PlayerSigningOut;
    public event OnDlcOwnershipChanged DlcOwnershipChanged;

    private SaveDataFileSystemPC _saveFileSystem = new SaveDataFileSystemPC();

    public ISaveDataFileSystem SaveDataFileSystem    => _saveFileSystem;
    public IMultiplayerActivity MultiplayerActivity => _multiplayerActivity;


    /// <summary>
    /// Unlike the GOG signed-in set, this has no Friends or DeepLinks and adds ManualConfigFiles
    /// and ShowDlcAdvertisement.
    /// </summary>
    protected virtual PlatformFeature Features { get; set; } = PlatformFeature.BackupFiles |
                                                       PlatformFeature.UploadFileCache |
                                                       PlatformFeature.QuitGame |
                                                       PlatformFeature.KeyRemapping |
                                                       PlatformFeature.MouseAndKeyboard |
                                                       PlatformFeature.ManualConfigFiles |
                                                       PlatformFeature.GenerateDeepLinks |
                                                       PlatformFeature.DiscordRedirect |
                                                       PlatformFeature.PatchNotes |
                                                       PlatformFeature.PlaceholderAvatars |
                                                       PlatformFeature.ShowDlcAdvertisement;
    /// <summary>
    /// Null until InitializePlatform runs; it serves as both the display name and the unique ID.
    /// </summary>
    protected virtual string PlatformUserId { get; set; }

    private const string FilenameForStoredUserId = "standalone-uid.txt";

    private MultiplayerActivityStub _multiplayerActivity = new MultiplayerActivityStub();
    private ISaveDir _saveDir;

    /// <summary>
    /// If reading or writing throws, the catch creates a new in-memory ID that is not written, so
    /// the next launch may get a different one.
    /// </summary>
    public virtual void InitializePlatform()
    {
        _saveDir = Application.isEditor
            ? new SaveDirEditor(AppManager.EnvironmentConfig.Environment)
            : new SaveDirStandalone(AppManager.EnvironmentConfig.Environment);

        try
        {
            var userIdFile = Path.Combine(_saveDir.GetUserIdFileDirectory(), FilenameForStoredUserId);
            if (TaskUtil.WaitForResult<bool>(_saveFileSystem.FileExists(userIdFile)))
            {
                // The file content is used as-is, with no trimming or validation.
                PlatformUserId = TaskUtil.WaitForResult<string>(_saveFileSystem.ReadAllText(userIdFile));
            }
            else
            {
                CreateUniquePlayerID();

                _saveFileSystem.DirectoryCreate(Path.GetDirectoryName(userIdFile)).Wait();
                // Written immediately, so every later launch reads back the same ID.
                _saveFileSystem.WriteAllText(userIdFile, PlatformUserId).Wait();
            }
        }
        catch (Exception ex)
        {
            Log.Error(LogGroups.Network, ex.ToString());
            CreateUniquePlayerID();
        }

        // Registration happens even when ID handling failed, because the catch has already
        // recovered with a fresh ID.
        DepInjector.AddProvider(this);
    }

    public void UpdatePlatform() { }

    public ISaveDir SaveDir => _saveDir;

    /// <summary>
    /// Neither callback is ever invoked.
    /// </summary>
    public void GetAuthSessionTicket(Action<string> onSuccess, Action<string> onFailure = null) { }

    public bool HasPlayerID() { return true; }

    public string GetPlayerDisplayName() { return PlatformUserId; }

    public string GetDisplayNameFromFriendPlatformID(string friendPlatformID) { return String.Empty; }

    public void GetDisplayNamesFromPlatformIDs(string[] platformIds, Action<bool, Dictionary<string, string>> onComplete) { }

    public string[] GetFriendPlatformIDs(bool includeSelf = true)
    {
        // With includeSelf, the only entry is the player's own ID.
        return !includeSelf ? new string[]{} : new string[] {PlatformUserId};
    }

    public string GetPlayerUniquePlatformID() { return PlatformUserId; }

    public string GetAlternatePlayerUniquePlatformID() { return null; }

    /// <summary>
    /// Always ready, because there is no sign-in step to wait for.
    /// </summary>
    public bool PlatformHasEverTriedToInitialize() { return true; }

    public bool PlatformIsInitialized() { return true; }

    public void RequestAvatarImageForUsers(string[] platformIds, PlatformAvatarImageSize size) { }

    public bool ShouldSendAnalytics() { return false; }


    public virtual string GetPlatformName()
    {
        return Application.isEditor ? "Editor" : "Standalone";
    }
    public string GetAuthorizationPlatformName() { return GetPlatformName(); }

    public bool SupportsFeature(PlatformFeature feature)
    {
        // HasFlag with several flags combined is true only if all of them are set; for example,
        // QuitGame | Friends returns false here.
        return Features.HasFlag(feature);
    }

    private void CreateUniquePlayerID()
    {
        // The result is "SSGuid-" followed by a GUID in its default hyphenated form.
        PlatformUserId = "SSGuid-" + System.Guid.NewGuid();
    }

    public bool IsModSupportEnabled()
    {
        return false;
    }

    public bool IsDlcInstalled(DLC dlc)
    {
        // On standalone platforms, we simply assume that DLC is always installed. This way, no extra
        // scene contents is loaded automatically. Instead, scene content is streamed on demand.
        return true;
    }

    public ModDefinition[] GetModInformation()
    {
        // Callers receive null, not an empty array.
        return null;
    }

    public void SetModEnabled(ModDefinition definition, bool enabled)
    {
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

    public void ShowAcquirePlayerIdDialog(ScreenManager screenManager, Action callbackUserAcquired)
    {
        throw new NotSupportedException();
    }

    public Action ReturnToMainMenu { set { } }

    public void CheatClearPlayerID() { }

    public IRunHistoryData CreateEmptyRunHistory() { return new RunHistoryDataSqlite(); }
    public bool HasFixedResolution() { return false; }
    public virtual bool HasFixedGraphicsQuality() { return false; }
    public GraphicsSettingsManager.GraphicsQuality GetGraphicsQuality() { return GraphicsSettingsManager.GraphicsQuality.CreateDefault(); }

    public virtual bool ShouldHighlightPlayerInMultiplayer(string platformId) { return false; }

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

    public string GetDlcRuntimePath(DLC dlc)
    {
        // DLC are not installed separately - so we rely on being able to stream from the CDN. As such, we pretend
        // that the DLC are always available locally (so the game doesn't try to download it to the device).
        return Addressables.RuntimePath;
    }
    public bool IsDlcAvailableToBuy(DLC dlc) { return true; }
    public bool TryShowDlcInfo(DLC dlc) { return false; }


    public string GetAuthenticationToken()
    {
        // Standalone has no authentication token
        return null;
    }
}
}
