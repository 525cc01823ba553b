/*
 * Dialog offering three online modes: daily challenge, hell royale and custom challenges. Opening
 * it lights new-content badges from the startup timestamps, then records both challenge kinds as
 * seen. A triggered mode first passes a platform permission check, during which the mode shows a
 * spinner and all buttons are locked, and only then starts. Hell royale and custom challenges also
 * require cross-play permission, and custom challenges additionally require the local
 * cross-network setting.
 */
using System.Threading.Tasks;
using LansaLix;
using UnityEngine;
using UnityEngine.UI;

public class MultiplayerOptionsDialog : GameModeOptionsDialog
{
    [SerializeField]
    private GameModeOption hellRoyaleOption = null;

    [SerializeField]
    private GameModeOption dailyChallengeOption = null;

    [SerializeField]
    private GameModeOption customChallengeOption = null;

    [SerializeField]
    private Button backButton = null;

    public override void Open(OnDialogCompleted callback = null)
    {
        // Reads the stored last-seen values, so it must run before the two calls below update
        // them.
        CheckLastSeen();
        saveManager?.SetDailyChallengeLastSeen();
        saveManager?.SetCustomChallengesLastSeen();

        base.Open(callback);
    }

    public override IGameUIComponent GetDefaultGameUISelectable()
    {
        return hellRoyaleOption.GetDefaultGameUISelectable();
    }

    /// <summary>
    /// Declared async void to match the base override; the input handler returns at the first
    /// await, before the permission check finishes.
    /// </summary>
    protected override async void TryTriggerButtons(IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        if (dailyChallengeOption.TryTrigger(triggeredUI, triggeredMappingID))
        {
            bool isAllowed = await CheckIfMultiplayerModesAreAllowed(
                dailyChallengeOption,
                MultiplayerModePermissions.AnyMultiplayer);

            if (!isAllowed)
            {
                return;
            }

            // For the daily challenge, the cross-play result only gets recorded in game state; the
            // details open whatever it says.
            await CheckIfCrossPlayPermissionsAllowed(false);
            gameStateManager.ShowDailyChallengeDetails();
        }
        else if (hellRoyaleOption.TryTrigger(triggeredUI, triggeredMappingID))
        {
            bool isAllowed = await CheckIfMultiplayerModesAreAllowed(
                hellRoyaleOption,
                MultiplayerModePermissions.AnyMultiplayer | MultiplayerModePermissions.CrossPlay);

            if (!isAllowed)
            {
                return;
            }

            // The warning appears only to players who have not unlocked every non-DLC class. It is
            // marked complete as soon as it is shown, so it never appears again, and the run then
            // starts only through the dialog's confirm action.
            if (!saveManager.HasSeenOneTimeMessage(OneTimeMessage.HellRushWarning)
                && !saveManager.HasUnlockedAllNonDlcClasses())
            {
                screenManager.ShowConfirmationDialog(OneTimeMessageUtil.GetLocalizedText(OneTimeMessage.HellRushWarning),
                    () => StartHellRush());
                saveManager.MarkOneTimeMessageComplete(OneTimeMessage.HellRushWarning);
            }
            else
            {
                StartHellRush();
            }
        }
        else if (customChallengeOption.TryTrigger(triggeredUI, triggeredMappingID))
        {
            bool isAllowed = await CheckIfMultiplayerModesAreAllowed(
                customChallengeOption,
                MultiplayerModePermissions.AnyMultiplayer | MultiplayerModePermissions.CrossPlay);

            if (!isAllowed)
            {
                return;
            }

            // Custom challenges also need the player's cross-network setting on, beyond the
            // platform permission.
            if (!PreferencesManager.Instance.CrossNetworkPlayEnabled)
            {
                screenManager.ShowNotificationDialog("Message_CrossPlayWarning_ModeUnavailable".Localize());
                return;
            }

            screenManager.ShowScreen(ScreenName.ChallengeOverview);
        }
    }

    /// <summary>
    /// The finally block restores the spinner and every button, even when an awaited platform call
    /// throws.
    /// </summary>
    private async Task<bool> CheckIfMultiplayerModesAreAllowed(GameModeOption triggeredGameMode, MultiplayerModePermissions permissionsRequired)
    {
        try
        {
            triggeredGameMode.ToggleSpinner(true);
            backButton.interactable = false;
            dailyChallengeOption.SetInteractable(false);
            hellRoyaleOption.SetInteractable(false);
            customChallengeOption.SetInteractable(false);

            // Starts as allowed, and each check can only clear the flag; the cross-play check is
            // skipped once multiplayer is denied.
            bool allowed = true;

            // Flag example: AnyMultiplayer | CrossPlay is 3, and 3 & 1 == 1 runs this check; for
            // the daily challenge the value is 1, and 1 & 2 == 0 skips the cross-play check.
            if (allowed
                && (permissionsRequired & MultiplayerModePermissions.AnyMultiplayer) == MultiplayerModePermissions.AnyMultiplayer)
            {
                var multiplayerAllowed = await AppManager.PlatformServices.IsMultiplayerAllowed();
                if (!multiplayerAllowed.HasPrivilege)
                {
                    // A denial with an empty reason blocks the mode without showing a dialog.
                    if (!string.IsNullOrEmpty(multiplayerAllowed.DenyReasonPreLocalized))
                    {
                        screenManager.ShowNotificationDialog(multiplayerAllowed.DenyReasonPreLocalized);
                    }

                    allowed = false;
                }
            }

            if (allowed
                && (permissionsRequired & MultiplayerModePermissions.CrossPlay) == MultiplayerModePermissions.CrossPlay)
            {
                var crossPlayAllowed = await CheckIfCrossPlayPermissionsAllowed(true);
                if (!crossPlayAllowed.HasPrivilege)
                {
                    screenManager.ShowNotificationDialog(crossPlayAllowed.DenyReasonPreLocalized);
                    allowed = false;
                }
            }

            return allowed;
        }
        finally
        {
            triggeredGameMode.ToggleSpinner(false);
            backButton.interactable = true;
            dailyChallengeOption.SetInteractable(true);
            hellRoyaleOption.SetInteractable(true);
            customChallengeOption.SetInteractable(true);
        }
    }

    private async Task<PermissionCheckResult> CheckIfCrossPlayPermissionsAllowed(bool showOsUiIfNotAllowed)
    {
        // The flag is passed through to the platform call, and every result is stored in game
        // state, whichever caller asked.
        var crossPlayAllowed = await AppManager.PlatformServices.IsCrossPlayAllowed(showOsUiIfNotAllowed);
        gameStateManager.SetLastCrossPlayCheckResult(crossPlayAllowed);
        return crossPlayAllowed;
    }

    private void StartHellRush()
    {
        SoundManager.PlaySfxSignal.Dispatch("UI_HellRoyale");
        gameStateManager.StartHellRoyaleRun(false);
    }

    private void CheckLastSeen()
    {
        // Without startup data the badges are left as they are.
        if (AppManager.StartUpData == null)
        {
            return;
        }

        // Each badge lights when the startup timestamp is newer than the stored last-seen value.
        dailyChallengeOption.EnableNotification(AppManager.StartUpData.DailyChallengeTimestamp > saveManager.GetMetagameSave().GetDailyChallengeLastSeen());
        customChallengeOption.EnableNotification(AppManager.StartUpData.CustomChallengesTimestamp > saveManager.GetMetagameSave().GetCustomChallengesLastSeen());
    }

    [System.Flags]
    private enum MultiplayerModePermissions
    {
        None = 0,
        /// <summary>
        /// Distinct bits let the two requirements be combined in one value.
        /// </summary>
        AnyMultiplayer = 1 << 0,
        CrossPlay = 1 << 1
    }
}
