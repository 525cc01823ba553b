/*
 * Lets the player look up a shared challenge by sharecode, browse recent and featured challenges,
 * or start creating a new one. The save manager arrives through NewProviderAvailable, and
 * CanInitialize holds back Initialize until it exists, because Initialize passes it to both
 * challenge lists. A sharecode submit or a recent row without cached data goes through the same
 * path. That path shows a cancellable loading dialog, starts a network lookup, and then either
 * opens the details screen or shows an error. The ignoreNetworkResponse flag and the waitingDialog
 * reference are shared between the dialog, the network callbacks and SetUIReady, which restores
 * the button, spinners and dialog.
 */
using LansaLix;
using LansaLix.Logging;
using LansaLix.Networking;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ChallengeOverviewScreen : UIScreen
{
    [SerializeField] private InputFieldContainer sharecodeEntryField;
    [SerializeField] private ProcessingSpinnerButton submitSharecodeButton;
    [SerializeField] private GameUISelectableButton newChallengeButton;
    [SerializeField] private GameUISelectableButton backButton;
    [SerializeField] private RecentChallengesUI recentChallengesUI;
    [SerializeField] private FeaturedChallengesUI featuredChallengesUI;

    [SerializeField, LocalizedTextKey] private string sharecodeNotFoundMessageKey;

    private SaveManager saveManager;
    /// <summary>
    /// Captured through the dialog's dialogInstantiated callback so that SetUIReady can close the
    /// loading dialog later.
    /// </summary>
    private Dialog waitingDialog;
    /// <summary>
    /// Set by the loading dialog's Cancel button and cleared each time a new loading dialog opens;
    /// both network callbacks check it, so a cancelled lookup never opens details or an error.
    /// </summary>
    private bool ignoreNetworkResponse;

    public override ScreenName GetScreenName()
    {
        return ScreenName.ChallengeOverview;
    }

    public override Hud.State GetHudState()
    {
        return Hud.State.Minimal;
    }

    public override IGameUIComponent GetDefaultGameUISelectable()
    {
        // Returns null while the featured list is still loading, and falls back to the
        // new-challenge button when no featured section exists.
        return featuredChallengesUI.GetDefaultGameUISelectable(newChallengeButton);
    }

    protected override bool CanInitialize()
    {
        // Initialize uses saveManager, so the screen waits until a provider has supplied it.
        return base.CanInitialize() && saveManager != null;
    }

    protected override void Initialize()
    {
        Log.Verbose(LogGroups.Gameflow, "Entered Challenge Overview");

        base.Initialize();

        // Clearing the text before the refresh leaves the submit button disabled on every entry.
        sharecodeEntryField.text = "";
        sharecodeEntryField.onValueChanged.AddListener(HandleSharecodeEntryChanged);
        RefreshSubmitSharecodeButton();

        recentChallengesUI.LoadRecentChallenges(saveManager, screenManager);
        featuredChallengesUI.LoadFeaturedChallenges(saveManager, screenManager);

        saveManager.SetCustomChallengesLastSeen();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        sharecodeEntryField.onValueChanged.RemoveListener(HandleSharecodeEntryChanged);
    }

    private void HandleSharecodeEntryChanged(string value)
    {
        RefreshSubmitSharecodeButton();
    }

    private void RefreshSubmitSharecodeButton()
    {
        // Any non-empty text enables submit, so a single space is accepted and sent as a code.
        submitSharecodeButton.interactable = sharecodeEntryField.text.Length > 0;
    }

    public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        // The text field gets first claim on input, so keys used for typing are not also treated
        // as screen commands.
        if (sharecodeEntryField.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID))
        {
            return true;
        }

        // Common inputs are forwarded but not returned early; the method returns true at the end
        // in every case, so all input counts as handled.
        if (triggeredMappingID == InputManager.Controls.Cheat
            || triggeredMappingID == InputManager.Controls.Settings
            || triggeredMappingID == InputManager.Controls.Escape)
        {
            screenManager.HandleCommonInputs(triggeredMappingID);
        }

        if (backButton.TryTrigger(triggeredUI, triggeredMappingID))
        {
            screenManager.ShowScreen(ScreenName.MainMenu);
        }
        else if (newChallengeButton.TryTrigger(triggeredUI, triggeredMappingID))
        {
            // The creation screen is only shown after the mod check. If mods block it, the warning
            // appears instead.
            if (AppManager.PlatformServices.AreAnyModsNonCosmetic())
            {
                string message = "Message_ModWarning_ModeUnavailable".Localize();
                screenManager.ShowNotificationDialog(message, callback: null, anchor: Dialog.Anchor.Center);
            }
            else
            {
                ShowChallengeCreationScreen(saveManager, screenManager);
            }
        }
        else if (submitSharecodeButton.button.TryTrigger(triggeredUI, triggeredMappingID))
        {
            // Disabled at once so a second submit can't start a parallel lookup; SetUIReady
            // re-enables it on failure, cancel or a missing DLC.
            submitSharecodeButton.interactable = false;

            string sharecode = sharecodeEntryField.text;
            // A pasted challenge deep link is reduced to its sharecode; any other text, including
            // links of another type, is sent unchanged.
            if (DeepLinkParser.TryGetDeepLinkData(sharecodeEntryField.text, out DeepLinkData deepLinkData) && deepLinkData.LinkType == DeepLinkData.DeepLinkType.Challenge)
            {
                sharecode = deepLinkData.Sharecode;
            }

            ShowLoadingCustomChallengeDialog();
            submitSharecodeButton.ToggleSpinner(true);
            LookUpChallengeBySharecode(sharecode);
        }
        else if (triggeredMappingID == InputManager.Controls.Submit && triggeredUI != null)
        {
            // Submit on an element inside a recent-challenge row: rows with cached challenge data
            // open at once, and rows with only a sharecode go through the network lookup.
            RecentChallengesRow recentChallengeRow = triggeredUI.component.GetComponentInParent<RecentChallengesRow>();
            if (recentChallengeRow != null)
            {
                ShowLoadingCustomChallengeDialog();

                if (recentChallengeRow.challengeData != null)
                {
                    ViewChallengeDetails(recentChallengeRow.challengeData);
                }
                else if (recentChallengeRow.sharecode != null)
                {
                    recentChallengesUI.ToggleSpinner(true);
                    LookUpChallengeBySharecode(recentChallengeRow.sharecode);
                }
            }
        }

        return true;
    }

    private void ShowLoadingCustomChallengeDialog()
    {
        // Reset here so that a Cancel from an earlier lookup does not suppress this one.
        ignoreNetworkResponse = false;

        var dialogData = new Dialog.Data
        {
            content = "Message_CustomChallenge_Loading".Localize(),
            button1Text = "Cancel".Localize(),
            allowKeyToClose = false,
            dialogInstantiated = (dialog) => waitingDialog = dialog,
            callback1 = () =>
            {
                ignoreNetworkResponse = true;
                SetUIReady();
            }
        };

        screenManager.ShowDialog(dialogData);
    }

    private void LookUpChallengeBySharecode(string sharecode)
    {
        HadesNetworkCaller.GetSharedRun(sharecode,
            (ChallengeData challenge) =>
            {
                // The response is also dropped if the player has left this screen while the
                // request was in flight.
                if (!ignoreNetworkResponse && screenManager.GetScreenActive(ScreenName.ChallengeOverview))
                {
                    ViewChallengeDetails(challenge);
                }
            },
            (LansaLix.Networking.NetworkErrorInformation error) =>
            {
                if (!ignoreNetworkResponse && screenManager.GetScreenActive(ScreenName.ChallengeOverview))
                {
                    // A server-provided localization key wins; otherwise the error is reduced to
                    // not-found or a generic load failure.
                    string localizationKey = error.GetResponseLocalizationKey();
                    if (localizationKey == null)
                    {
                        localizationKey = error.IsDataNotFound()
                            ? "Message_ChallengeNotFound"
                            : "Message_ChallengeLoadFailed"; // Inform user of other error types more generally.
                    }

                    screenManager.ShowNotificationDialog(localizationKey.Localize());
                    SetUIReady();
                }
            },
            logSignal: true);
    }

    private void ViewChallengeDetails(ChallengeData challengeData, bool editable = false)
    {
        // A null DLC list skips the check; a challenge that needs Hellforged on a save without it
        // stops here and restores the UI instead of opening details.
        if (challengeData.GetStartingConditions().EnabledDlcs != null)
        {
            if (challengeData.GetStartingConditions().EnabledDlcs.Contains(DLC.Hellforged) && !saveManager.IsDlcInstalled(DLC.Hellforged))
            {
                var message = "Message_Challenge_DLC_Hellforged_Required".Localize();
                screenManager.ShowNotificationDialog(message);
                SetUIReady();
                return;
            }
        }
        // The editable parameter defaults to false, so shared and recent challenges open
        // read-only.
        screenManager.ShowChallengeDetailsScreen(screen => (screen as ChallengeDetailsScreen).SetChallenge(RunType.Share, challengeData, editable));
    }

    /// <summary>
    /// Static so callers need only the two managers; a new challenge starts at ascension level 1
    /// with every installed DLC enabled and opens in editable mode.
    /// </summary>
    public static void ShowChallengeCreationScreen(SaveManager saveManager, ScreenManager screenManager)
    {
        var startingConditions = new StartingConditions();
        startingConditions.SetAscensionLevel(1);
        startingConditions.EnableAllInstalledDlc(saveManager);

        screenManager.ShowChallengeDetailsScreen(screen => (screen as ChallengeDetailsScreen).SetChallenge(RunType.Share, new ChallengeData(startingConditions), editable: true));
    }

    public override void NewProviderAvailable(IProvider newProvider)
    {
        base.NewProviderAvailable(newProvider);
        // The provider is passed saveManager by reference, so it can assign the field that
        // CanInitialize waits on.
        newProvider.MapProvider(ref saveManager);
    }

    private void SetUIReady()
    {
        submitSharecodeButton.interactable = true;
        // OrNull guards these targets, which may be destroyed or unset by the time a late callback
        // or the dialog's Cancel runs.
        GameObjectUtil.OrNull(submitSharecodeButton)?.ToggleSpinner(false);
        GameObjectUtil.OrNull(recentChallengesUI)?.ToggleSpinner(false);
        GameObjectUtil.OrNull(waitingDialog)?.Close(isBaseScreenChange: false);
    }
}
