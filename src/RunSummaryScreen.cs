/*
 * Shows the details of one finished run. When the screen is opened from a challenge leaderboard,
 * the player can step to the previous or next entry, which fetches leaderboard pages and run data
 * over the network as needed. Setup stores the run, the return action and the optional leaderboard
 * context. Initialize then finds the run's position in the loaded entries and fills the details
 * panel. Network requests share a waiting dialog and the ignoreNetworkResponse flag, which the
 * dialog's cancel action sets so that late responses are dropped. The screen also uploads the run
 * to make it public before creating a shared challenge or copying a link to it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using LansaLix;
using LansaLix.Logging;
using LansaLix.Networking;
using UnityEngine;
using Object = UnityEngine.Object;

public sealed class RunSummaryScreen : UIScreen
{
    /// <summary>
    /// Paging context: the entries of the page loaded now, which page that is, the last page and
    /// the page size.
    /// </summary>
    public class RunSummaryLeaderboardData
    {
        public RunType challengeType = RunType.Class;
        public string challengeId;
        public List<ChallengeLeaderboardData.LeaderEntry> currentEntries;
        /// <summary>
        /// Passed unchanged to the leaderboard request whenever another page is fetched.
        /// </summary>
        public string[] friendIds;
        /// <summary>
        /// Page size. It caps how many entries are kept from each fetched page and gives the index
        /// used when stepping back onto the previous page.
        /// </summary>
        public int maxRows;
        /// <summary>
        /// Pages are counted from 1, as the checks against page 1 below assume.
        /// </summary>
        public int currentPage;
        public int lastPage;
    }
    
    public override ScreenName GetScreenName()
    {
        return ScreenName.RunSummary;
    }
    public override Hud.State GetHudState()
    {
        return Hud.State.Minimal;
    }

    [SerializeField] private RunSummaryDetailsUI  summaryDetailsUI;
    [SerializeField] private GameUISelectableButton previousEntryButton;
    [SerializeField] private GameUISelectableButton nextEntryButton;
    [SerializeField] private GameUISelectableButton viewChallengeButton;
    [SerializeField] private GameUISelectableButton createChallengeButton;
    [SerializeField] private GameUISelectableButton createChallengeButton2;
    [SerializeField] private GameUISelectableButton copySteamDeeplinkButton;
    [SerializeField] private GameUISelectableButton backButton;
    
    [SerializeField] [LocalizedTextKey] private string createChallengeConfirmationKey;

    /// <summary>
    /// The run ID is formatted into this to build the link copied to the clipboard.
    /// </summary>
    private const string DEEPLINK_FORMAT = "monstertrain://runresult/{0}";
    
    private const int PREVIOUS_ENTRY_OFFSET = -1;
    private const int NEXT_ENTRY_OFFSET = 1;
    
    private SaveManager            saveManager;
    private GameStateManager       gameStateManager;
    private StatusEffectManager    statusEffectManager;
    private LansaLix.IPlatformServices   platformServices;
    
    private RunAggregateData    runData;
    private System.Action             onReturn;
    private RunSummaryLeaderboardData runSummaryLeaderboardData;
    /// <summary>
    /// Position of the shown run within currentEntries. It is only used when leaderboard data is
    /// present.
    /// </summary>
    private int                 currentEntryIndex;

    /// <summary>
    /// The screen manager delivers this through a creation callback. That callback checks
    /// showWaitingDialog, so a dialog delivered after the response has already arrived is closed at
    /// once.
    /// </summary>
    private Dialog              waitingDialog;
    /// <summary>
    /// Set by the waiting dialog's cancel action. Response handlers return early while it is true,
    /// and each new request clears it.
    /// </summary>
    private bool                ignoreNetworkResponse;

    /// <summary>
    /// Cleared by CloseWaitingDialog, so a dialog delivered later closes itself on arrival.
    /// </summary>
    private bool                showWaitingDialog = true;

    public override IGameUIComponent GetDefaultGameUISelectable()
    {
        return summaryDetailsUI.GetDefaultGameUISelectable();
    }
    
    public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        // The details panel gets first claim on input. Only what it leaves is checked against this
        // screen's buttons.
        if (summaryDetailsUI.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID))
        {
            return true;
        }

        // Cheat and the Settings to Escape range are passed to the common handler but not consumed, so the
        // button checks below still run for them.
        if (triggeredMappingID == InputManager.Controls.Cheat || triggeredMappingID >= InputManager.Controls.Settings && triggeredMappingID <= InputManager.Controls.Escape)
        {
            screenManager.HandleCommonInputs(triggeredMappingID);
        }
        
        if (backButton.TryTrigger(triggeredUI, triggeredMappingID))
        {
            onReturn?.Invoke();
            return true;
        }   
        
        if (copySteamDeeplinkButton.TryTrigger(triggeredUI, triggeredMappingID))
        {
            HandleCopyDeeplink();
            return true;
        }
        
        if (viewChallengeButton.TryTrigger(triggeredUI, triggeredMappingID))
        {
            HandleViewChallengeButton();
            return true;
        }
        
        if (createChallengeButton.TryTrigger(triggeredUI, triggeredMappingID) ||
            createChallengeButton2.TryTrigger(triggeredUI, triggeredMappingID))
        {
            HandleCreateChallengeButton();
            return true;
        }
        
        if (previousEntryButton.TryTrigger(triggeredUI, triggeredMappingID))
        {
            NavigateToNextEntry(PREVIOUS_ENTRY_OFFSET);
            return true;
        }
        
        if (nextEntryButton.TryTrigger(triggeredUI, triggeredMappingID))
        {
            NavigateToNextEntry(NEXT_ENTRY_OFFSET);
            return true;
        }

        // Unmatched input is still reported as handled.
        return true;
    }

    public void Setup(RunAggregateData runData, System.Action onReturn, RunSummaryLeaderboardData runSummaryLeaderboardData = null)
    {
        this.runData                   = runData;
        this.onReturn                  = onReturn;
        this.runSummaryLeaderboardData = runSummaryLeaderboardData;

        // Navigation buttons are refreshed straight away. The details panel is refilled here only
        // if the screen is already initialized; otherwise Initialize fills it.
        RefreshNavigationButtons();
        if (initialized)
        {
            UpdateSummaryDetailsUI();
        }
    }

    public override void NewProviderAvailable(IProvider newProvider)
    {
        base.NewProviderAvailable(newProvider);

        DepInjector.MapProvider(newProvider, ref saveManager);
        DepInjector.MapProvider(newProvider, ref gameStateManager);
        DepInjector.MapProvider(newProvider, ref statusEffectManager);
        DepInjector.MapProvider(newProvider, ref platformServices);
    }
    
    protected override bool CanInitialize()
    {
        return base.CanInitialize() &&
               saveManager         != null &&
               gameStateManager    != null &&
               statusEffectManager != null &&
               assetLoadingManager != null &&
               platformServices    != null;
    }
    
    protected override void Initialize()
    {
        Log.Verbose(LogGroups.Gameflow, "Entered Run Summary");

        base.Initialize();

        // The link-copy button is shown only where the platform can generate deep links.
        copySteamDeeplinkButton.gameObject.SetActive(AppManager.PlatformServices.SupportsFeature(PlatformFeature.GenerateDeepLinks));
        if (runSummaryLeaderboardData != null)
        {
            // FindIndex gives -1 when the run isn't among the loaded entries. The previous-entry
            // check then depends on the page alone, and stepping forward from -1 lands on index 0.
            currentEntryIndex = runSummaryLeaderboardData.currentEntries.FindIndex(e => e.GetRunId() == runData.GetID());
        }

        UpdateSummaryDetailsUI();
    }

    public override void OnLanguageChanged()
    {
        base.OnLanguageChanged();
        UpdateSummaryDetailsUI();
    }

    private void UpdateSummaryDetailsUI()
    {
        RefreshNavigationButtons();
        // The null-conditional call skips the details panel if it isn't assigned.
        summaryDetailsUI?.Setup(runData, runSummaryLeaderboardData, saveManager.GetAllGameData(), statusEffectManager, assetLoadingManager, saveManager);
    }

    private void RefreshNavigationButtons()
    {
        previousEntryButton?.gameObject.SetActive(HasPreviousLeaderboardEntry());
        nextEntryButton?.gameObject.SetActive(HasNextLeaderboardEntry());
    }
    
    private bool HasPreviousLeaderboardEntry()
    {
        // An earlier entry exists when this isn't the first page or the run isn't first on its
        // page. For example, page 1 at index 0 hides the button, while page 2 at index 0 shows it.
        return runSummaryLeaderboardData != null && (runSummaryLeaderboardData.currentPage > 1 || currentEntryIndex > 0);
    }
    
    private bool HasNextLeaderboardEntry()
    {
        // This mirrors the previous check. For example, on page 3 of 3 with 10 entries, the button
        // shows only while the index is below 9.
        return runSummaryLeaderboardData != null &&
               (runSummaryLeaderboardData.currentPage < runSummaryLeaderboardData.lastPage || currentEntryIndex < runSummaryLeaderboardData.currentEntries.Count - 1);
    }
    
    private void FetchCurrentRunDetails()
    {
        // Loads the full run behind the entry at currentEntryIndex. On success it replaces runData
        // and redraws, unless the request was cancelled or this screen is no longer active.
        ChallengeLeaderboardData.LeaderEntry currentEntry = runSummaryLeaderboardData.currentEntries[currentEntryIndex];
        HadesNetworkCaller.GetGameRun(currentEntry.GetPlayerId(), currentEntry.GetRunId(), 
            runAggregateData =>
            {
                if (ignoreNetworkResponse)
                {
                    return;
                }
                
                CloseWaitingDialog();
                if (!screenManager.GetScreenActive(ScreenName.RunSummary))
                {
                    return;
                }

                runData = runAggregateData;
                UpdateSummaryDetailsUI();
            },
            error =>
            {
                if (ignoreNetworkResponse)
                {
                    return;
                }
                
                CloseWaitingDialog();
                // A failure is reported only while this screen is still active.
                if (screenManager.GetScreenActive(ScreenName.RunSummary))
                {
                    string message = error.GetResponseLocalizationKey("Message_RunSummaryLoadFailed");
                    screenManager.ShowNotificationDialog(message.Localize(), null, Dialog.Anchor.Center);
                }
            });
    }

    private void NavigateToNextEntry(int nextEntryOffset)
    {
        // Each navigation starts a fresh request: it clears the cancel flag and marks the waiting
        // dialog as wanted.
        ignoreNetworkResponse  = false;
        showWaitingDialog = true;
        // The index and the entry list are copied before anything changes, so the dialog's cancel
        // action can put both back even after a page fetch has replaced currentEntries.
        int tempCurrentEntryIndex = currentEntryIndex;
        List<ChallengeLeaderboardData.LeaderEntry> tempLeaderboardEntries = new List<ChallengeLeaderboardData.LeaderEntry>(runSummaryLeaderboardData.currentEntries);
        screenManager.ShowWaitingDialog("Message_RunSummary_Loading".Localize(), dialog =>
        {
            waitingDialog = dialog;
            if (!showWaitingDialog)
            {
                waitingDialog?.Close(false);
            }
        }, delegate
        {
            currentEntryIndex = tempCurrentEntryIndex;
            runSummaryLeaderboardData.currentEntries = tempLeaderboardEntries;
            
            // Any response still in flight is ignored after a cancel.
            ignoreNetworkResponse = true;
        });
        
        // Stepping off either end of the page moves to the neighbouring page. For example, with
        // maxRows 10 on page 2, going back from index 0 gives -1, so the index becomes 9 and page
        // 1 is fetched. Going forward past the last entry sets the index to 0 and fetches the next
        // page.
        int newEntryIndex = currentEntryIndex + nextEntryOffset;
        if (newEntryIndex < 0)
        {
            // No earlier page exists, so nothing is fetched.
            if (runSummaryLeaderboardData.currentPage == 1)
            {
                return;
            }

            currentEntryIndex = runSummaryLeaderboardData.maxRows - 1;
            FetchLeaderboardEntries(runSummaryLeaderboardData.currentPage - 1);
        }
        else if (newEntryIndex > runSummaryLeaderboardData.currentEntries.Count - 1)
        {
            // Already on the last page, so nothing is fetched.
            if (runSummaryLeaderboardData.currentPage == runSummaryLeaderboardData.lastPage)
            {
                return;
            }

            currentEntryIndex = 0;
            FetchLeaderboardEntries(runSummaryLeaderboardData.currentPage + 1);
        }
        else
        {
            currentEntryIndex = newEntryIndex;
            FetchCurrentRunDetails();
        }
    }

    private void FetchLeaderboardEntries(int newPage)
    {
        // The coroutine is started on the shared global behaviour rather than on this screen's own
        // object.
        GlobalMonoBehavior.Inst.StartCoroutine(FetchLeaderboardEntriesCoroutine(newPage));
    }

    private IEnumerator FetchLeaderboardEntriesCoroutine(int newPage)
    {
        // Cross-play counts only when the preference is on and the platform check completes
        // successfully with the privilege. A faulted or cancelled check counts as no privilege.
        bool hasCrossPlayPrivilege = false;
        if (PreferencesManager.Instance.CrossNetworkPlayEnabled)
        {
            System.Threading.Tasks.Task<PermissionCheckResult> checkCrossPlayTask = AppManager.PlatformServices.IsCrossPlayAllowed(false);
            // Waits frame by frame for the platform task instead of blocking the main thread.
            yield return new WaitUntil(() => checkCrossPlayTask.IsCompleted);
            
            hasCrossPlayPrivilege = checkCrossPlayTask.Status == System.Threading.Tasks.TaskStatus.RanToCompletion && checkCrossPlayTask.Result.HasPrivilege;
        }
        
        HadesNetworkCaller.GetChallengeLeaderboard(
            runSummaryLeaderboardData.challengeType,
            runSummaryLeaderboardData.challengeId, 
            null,
            runSummaryLeaderboardData.friendIds, 
            newPage, 
            runSummaryLeaderboardData.maxRows,
            leaderboardData =>
            {
                if (!ignoreNetworkResponse)
                {
                    CloseWaitingDialog();
                    if (screenManager.GetScreenActive(ScreenName.RunSummary))
                    {
                        // The requested page becomes current. Entries are replaced only when the
                        // response has some, trimmed to maxRows. The run at currentEntryIndex,
                        // which was set before the fetch, is then loaded.
                        runSummaryLeaderboardData.currentPage = newPage;
                        if (leaderboardData.GetLeaderboardEntries() != null)
                        {
                            runSummaryLeaderboardData.currentEntries = leaderboardData.GetLeaderboardEntries().Take(runSummaryLeaderboardData.maxRows).ToList();
                        }
        
                        FetchCurrentRunDetails();
                    }
                }
            },
            error =>
            {
                if (!ignoreNetworkResponse)
                {
                    CloseWaitingDialog();
                    if (screenManager.GetScreenActive(ScreenName.RunSummary))
                    {
                        string message = error.GetResponseLocalizationKey("Message_LeaderboardLoadFailed");
                        screenManager.ShowNotificationDialog(message.Localize(), null, Dialog.Anchor.Center);
                    }
                }
            },
            true,
            !hasCrossPlayPrivilege);
    }

    private void CloseWaitingDialog()
    {
        // Clearing the flag first covers a dialog that hasn't been delivered yet; it closes itself
        // when it arrives.
        showWaitingDialog = false;
        waitingDialog?.Close(false);
    }
    
    private void HandleCreateChallengeButton()
    {
        // Challenges can't be created while non-cosmetic mods are active, or from a run that used
        // the Hellforged DLC when this install lacks it.
        if (AppManager.PlatformServices.AreAnyModsNonCosmetic())
        {
            screenManager.ShowNotificationDialog("Message_ModWarning_ModeUnavailable".Localize(), null, Dialog.Anchor.Center);
            return;
        }
        
        if (runData.GetStartingConditions().EnabledDlcs.Contains(DLC.Hellforged) && !saveManager.IsDlcInstalled(DLC.Hellforged))
        {
            screenManager.ShowNotificationDialog("Locked_Requires_DLC_Hellforged".Localize(), null, Dialog.Anchor.Center);
            return;
        }
        
        // After confirmation the run is uploaded first, and then the challenge is submitted. Both
        // create buttons stay disabled until the submit's completion callback re-enables them, and
        // the null checks cover buttons destroyed by then.
        screenManager.ShowConfirmationDialog(createChallengeConfirmationKey.Localize(), delegate
        {
            HandleRunSummaryUpload(() =>
            {
                createChallengeButton.interactable = false;
                createChallengeButton2.interactable = false;
                gameStateManager.SubmitShareChallenge(runData.GetStartingConditions(), runData.GetID(), null, 
                    () =>
                    {
                        if (createChallengeButton != null)
                        {
                            createChallengeButton.interactable = true;
                        }
                        if (createChallengeButton2 != null)
                        {
                            createChallengeButton2.interactable = true;
                        }
                    });
            });
        }, null, Dialog.Anchor.Center);
    }

    private void HandleViewChallengeButton()
    {
        if (runData.GetStartingConditions().EnabledDlcs.Contains(DLC.Hellforged) && !saveManager.IsDlcInstalled(DLC.Hellforged))
        {
            screenManager.ShowNotificationDialog("Message_Challenge_DLC_Hellforged_Required".Localize(), null, Dialog.Anchor.Center);
            return;
        }
        
        // A challenge ID from the leaderboard context takes priority. Otherwise the run's own
        // challenge or share ID is used.
        string challengeId = runSummaryLeaderboardData?.challengeId ?? runData.GetChallengeOrShareId();
        screenManager.ShowChallengeDetailsScreen(screen =>
        {
            (screen as ChallengeDetailsScreen).FetchChallenge(runData.GetRunTypeEnum(), challengeId);
        });
    }
    
    private void HandleCopyDeeplink()
    {
        // Public runs have their link copied right away. For a private run, the clipboard is
        // emptied first and the link is copied only after the upload succeeds.
        if (runData.IsPublic())
        {
            CoreUtil.CopyToClipboard(string.Format(DEEPLINK_FORMAT, runData.GetID()));
        }
        else
        {
            CoreUtil.CopyToClipboard(string.Empty);
            HandleRunSummaryUpload(() =>
            {
                CoreUtil.CopyToClipboard(string.Format(DEEPLINK_FORMAT, runData.GetID()));
            });
        }
    }

    private void HandleRunSummaryUpload(System.Action successCallback)
    {
        // Follows the same waiting-dialog steps as navigation, but cancelling only sets the ignore
        // flag.
        ignoreNetworkResponse  = false;
        showWaitingDialog = true;
        screenManager.ShowWaitingDialog("Message_RunSummary_Uploading".Localize(), dialog =>
        {
            waitingDialog = dialog;
            if (!showWaitingDialog)
            {
                waitingDialog?.Close(false);
            }
        }, delegate
        {
            ignoreNetworkResponse = true;
        });
        
        // The run is marked public before uploading. It is set back to private when the upload
        // fails or when its success arrives after a cancel.
        runData.SetPublic(true);
        HadesNetworkCaller.UploadPlayerSaveFile(runData, HadesNetworkCaller.SaveMode.Default,
            (string json) =>
            {
                if (!ignoreNetworkResponse)
                {
                    CloseWaitingDialog();
                    // On success the run is also recorded in the run history before the caller's
                    // callback runs.
                    saveManager.RunHistoryManager.AddRun(runData);
                    successCallback?.Invoke();
                }
                else
                {
                    runData.SetPublic(false);
                }
            },
            delegate (NetworkErrorInformation networkErrorInformation)
            {
                runData.SetPublic(false);
                if (!ignoreNetworkResponse)
                {
                    CloseWaitingDialog();
                    if (screenManager.GetScreenActive(ScreenName.RunSummary))
                    {
                        // Falls back to a generic upload-failed key when the error supplies none.
                        string messageKey = networkErrorInformation.GetResponseLocalizationKey();
                        if (messageKey == null)
                        {
                            messageKey = "Message_RunSummaryUploadFailed";
                        }
                        screenManager.ShowNotificationDialog(messageKey.Localize(), null, Dialog.Anchor.Center);
                    }
                }
            }, 
            true,
            AppManager.PlatformServices.SupportsFeature(PlatformFeature.CrossNetworkPlayToggle));
    }
}
