using LansaLix.Loading;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace LansaLix
{
    //Called when a texture is found based on given id.
    public delegate void OnAvatarImageFound(string platformId, Texture2D avatarImage);

    /// <summary>
    /// Small is 0, so an unset size field requests Small images.
    /// </summary>
    public enum PlatformAvatarImageSize
    {
        Small,
        Medium,
        Large
    }

    /// <summary>
    /// Carries no arguments; handlers must re-check ownership, for example with IsDlcInstalled.
    /// </summary>
    public delegate void OnDlcOwnershipChanged();

    /// <summary>
    /// Interface that abstracts platform specific features and services.
    /// </summary>
    public interface IPlatformServices {

        void InitializePlatform();

        string GetPlatformName();

        string GetAuthorizationPlatformName();

        bool PlatformIsInitialized();

        bool PlatformHasEverTriedToInitialize();

        void UpdatePlatform();

        ISaveDataFileSystem SaveDataFileSystem { get; }

        ISaveDir SaveDir { get; }

        IMultiplayerActivity MultiplayerActivity { get; }

        /// <summary>
        /// Check for whether the platform has a specific feature.
        /// </summary>
        /// <param name="feature">Platform capability</param>
        /// <returns>True if the platform has the corresponding feature/API. False otherwise.</returns>
        bool SupportsFeature(PlatformFeature feature);

        bool HasPlayerID();

        /// <summary>
        /// Gets an identification that should remain unique no matter how many Player IDs a person (user) has.
        /// The ID should be semi-permanent and maybe able to handle same ID being on multiple platform as long as its unique to the platform name as well.
        /// </summary>
        /// <returns>A unique identifier as a string.</returns>
        string GetPlayerUniquePlatformID();

        string GetAlternatePlayerUniquePlatformID();

        string GetPlayerDisplayName();

        /// <summary>
        /// includeSelf is true when omitted.
        /// </summary>
        string[] GetFriendPlatformIDs(bool includeSelf = true);

        string GetDisplayNameFromFriendPlatformID(string friendPlatformID);

        /// <summary>
        /// Reports through onComplete rather than a return value, passing a bool and a
        /// string-to-string map.
        /// </summary>
        void GetDisplayNamesFromPlatformIDs(string[] platformIds, Action<bool, Dictionary<string, string>> onComplete);

        /// <summary>
        /// Gets an auth ticket of the current user, if the platform has such functionality.
        /// </summary>
        /// <param name="onSuccess">Called if a ticket was successfully returned. Contains a string of the ticket data which should be sent to the server.</param>
        /// <param name="onFailure">Called if a ticket cound not be generated/returned.</param>
        void GetAuthSessionTicket(Action<string> onSuccess, Action<string> onFailure = null);

        /// <summary>
        /// Determines if the platform allow us to send game analytics. This should at a minimum check player privacy settings - whether global or platform specific.
        /// </summary>
        /// <returns>True if the game should send it's analytics to server. False if the player privacy settings disallow it.</returns>
        bool ShouldSendAnalytics();

        /// <summary>
        /// Returns nothing; each image is delivered through AvatarImageFound together with its
        /// platform ID.
        /// </summary>
        void RequestAvatarImageForUsers(string[] platformIds, PlatformAvatarImageSize size);
        event OnAvatarImageFound AvatarImageFound;

        /// <summary>
        /// ID change, display-info change and sign-out are separate events; subscribe to each one
        /// that matters.
        /// </summary>
        event OnPlayerIDChanged PlayerIDChanged;
        event OnPlayerDisplayInfoChanged PlayerDisplayInfoChanged;
        event OnPlayerSigningOut PlayerSigningOut;

        event OnDlcOwnershipChanged DlcOwnershipChanged;

        bool IsModSupportEnabled();
        bool IsDlcInstalled(DLC dlc);

        /// <summary>
        /// Both checks return tasks; await them, and read DenyReasonPreLocalized when HasPrivilege
        /// is false.
        /// </summary>
        System.Threading.Tasks.Task<PermissionCheckResult> IsMultiplayerAllowed();
        System.Threading.Tasks.Task<PermissionCheckResult> IsCrossPlayAllowed(bool showUiIfNotAllowed);

        bool AreAnyModsNonCosmetic();
        bool AreModsOnline();

        void ShowAcquirePlayerIdDialog(ScreenManager screenManager, System.Action callbackUserAcquired);

        /// <summary>
        /// Set-only, so callers can supply the callback but never read it back.
        /// </summary>
        Action ReturnToMainMenu { set; }

        void CheatClearPlayerID();

        IRunHistoryData CreateEmptyRunHistory();

        bool HasFixedResolution();
        bool HasFixedGraphicsQuality();
        GraphicsSettingsManager.GraphicsQuality GetGraphicsQuality();

        /// <summary>
        /// Very platform specific. Checks if the platform has marked their own current player who mostly is the current player themselves.
        /// </summary>
        /// <param name="platformId">The platformID value of the player we are checking - aka the "user" we are checking.</param>
        /// <returns>True if the platform should highlight this current player. False if the player should not highlight themselves.</returns>
        bool ShouldHighlightPlayerInMultiplayer(string platformId);
        bool OpenUserInfo(string userID);

        CrossScenePrefabList.PlatformRestrictions GetPlatformRestrictionsAllowed();
        bool IsSuppressingFileIOErrors();

        InputDeviceType GetInitialInputDeviceType();
        PreferencesManager.UIScaleMode GetInitialUIScaleMode();

        /// <summary>
        /// The result comes through callback, not a return value, so code after the call cannot
        /// rely on it.
        /// </summary>
        void IsNetworkOffline(bool wasExplicitUserAction, Action<bool> callback);

        /// <summary>
        /// Attempts to show a platform-specific virtual keyboard.
        /// </summary>
        /// <param name="fieldTitle">Title for the field being edited.</param>
        /// <param name="fieldDescription">Description for the text entry panel.</param>
        /// <param name="existingText">Any existing text in the wrapped field.</param>
        /// <param name="callback">The callback with updated text when the user exits the panel.</param>
        /// <returns>Whether opening the virtual keyboard succeeded on not.</returns>
        bool TryShowVirtualKeyboard(string fieldTitle, string fieldDescription, string existingText, Action<string> callback);

        bool HasPlayerSignedOut();

        string GetDlcRuntimePath(DLC dlc);
        bool IsDlcAvailableToBuy(DLC dlc);
        bool TryShowDlcInfo(DLC dlc);
        string GetAuthenticationToken();
    }

/// <summary>
/// These handlers receive no arguments, so listeners must query the service for the new state.
/// </summary>
public delegate void OnPlayerIDChanged();
public delegate void OnPlayerDisplayInfoChanged();
public delegate void OnPlayerSigningOut();

// PlatformFeature is a flag container meaning we combine these using binary operators.
// If you use [Flags] the debugger will even show you what engines we currently support.
// Avoid setting the value to 0. Leave that for none/nothing. Avoid adjusting the numbers once they are set as that affects serialization in both Unity Save Data Files and platform sandboxes.
[Flags]
    public enum PlatformFeature {
        None                     = 0,
        /// <summary>
        /// Bit 0 (value 1) is never used; the first feature is 1 &lt;&lt; 1 = 2, e.g. Friends |
        /// Mods = 2 | 8 = 10.
        /// </summary>
        Friends                  = 1 << 1,
        AuthTickets              = 1 << 2,
        Mods                     = 1 << 3,
        DeepLinks                = 1 << 4,
        BackupFiles              = 1 << 5,
        UploadFileCache          = 1 << 6,
        CrossNetworkPlayToggle   = 1 << 7,
        QuitGame                 = 1 << 8,
        UserLogin                = 1 << 9,
        KeyRemapping             = 1 << 10,
        MouseAndKeyboard         = 1 << 11,
        SafeZoneAdjustment       = 1 << 12,
        ManualConfigFiles        = 1 << 13,
        SendFriendInvites        = 1 << 14,
        GenerateDeepLinks        = 1 << 15,
        DiscordRedirect          = 1 << 16,
        PatchNotes               = 1 << 17,
        ShowUserBeforeFTUE       = 1 << 18,
        DisplayNameAuthority     = 1 << 19,
        RequireMultiplayerPlatformIndicator = 1 << 20,
        PlaceholderAvatars       = 1 << 21,
        ThrottleRequests         = 1 << 22,
        /// <summary>
        /// The highest bit here is 1 &lt;&lt; 23 = 8388608; an int enum has room up to 1 &lt;&lt;
        /// 30 before the sign bit.
        /// </summary>
        ShowDlcAdvertisement     = 1 << 23,
    }

    /// <summary>
    /// A default PermissionCheckResult has HasPrivilege false and a null reason, so it reads as
    /// denied.
    /// </summary>
    public struct PermissionCheckResult {
        public bool HasPrivilege;
        public string DenyReasonPreLocalized;
    }

}
