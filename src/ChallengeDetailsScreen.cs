/*
 * Shows one challenge's starting conditions and leaderboard, and lets the player start, continue
 * or create a challenge from it. FetchChallenge or SetChallenge records the challenge type and
 * edit flags and shows the spinner. The data then comes back through HandleChallengeData, which
 * stores it only while this screen is active and calls TryInitialize. Initialize runs once
 * CanInitialize sees the injected managers and the data. It derives a Mode and sets up every child
 * widget and button for it. Input goes to the child widgets first, then to the buttons. Submitting
 * passes through a chain of optional confirmation dialogs before a run is started, continued or a
 * created challenge is sent.
 */
using System.Collections.Generic;
using DG.Tweening;
using LansaLix;
using LansaLix.Logging;
using LansaLix.Networking;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChallengeDetailsScreen : UIScreen, IProvider
{
    /// <summary>
    /// Gives the run type that Initialize makes active in the save for each mode. A created
    /// challenge is saved as a Share run, just like one loaded by sharecode.
    /// </summary>
    private static readonly Dictionary<Mode, RunType> ModeToRunType = new Dictionary<Mode, RunType>
    {
        {Mode.SharecodeChallenge, RunType.Share},
        {Mode.DailyChallenge, RunType.Daily},
        {Mode.CreateChallenge, RunType.Share}
    };

    public enum Mode
    {
        SharecodeChallenge,
        DailyChallenge,
        CreateChallenge,
    }

    /// <summary>
    /// Reported by the submit button. ContinueRun sends TrySubmit to resuming the saved run; any
    /// other value goes down the create or new-run path.
    /// </summary>
    public enum SubmitButtonResult
    {
        None,
        NewRun,
        ContinueRun
    }

    /// <summary>
    /// Sentinel id: when FetchChallenge gets it with a non-Share run type, it requests the current
    /// daily challenge, or yesterday's, rather than a challenge by id. The back and
    /// yesterday's-challenge buttons both pass it.
    /// </summary>
    public const string CURRENT_DAILY_CHALLENGE_ID = "GET_CURRENT_DAILY_CHALLENGE_ID";

    /// <summary>
    /// Its raycast blocking is switched off by SetSubmitting while a created challenge is being
    /// sent, so the screen can't be clicked meanwhile.
    /// </summary>
    [SerializeField] private CanvasGroup interactionCanvasGroup = default;
    [SerializeField] private TMP_Text titleLabel = default;
    [SerializeField] private ChallengeSubmitButton submitButton = default;
    [SerializeField] private GameUISelectableButton yesterdaysChallengeButton = default;
    [SerializeField] private GameUISelectableButton randomizeDetailsButton = default;
    [SerializeField] private GameUISelectableButton backButton = default;
    [SerializeField] private GameObject dlcHellforgedIndicator = default;

    [Space]
    [SerializeField] private ChallengeDetailsUI detailsUI = default;
    [SerializeField] private LeaderboardUI leaderboard = default;
    [SerializeField] private Spinner loadingSpinner = default;

    [Space]
    [SerializeField] private ChallengeSharingOptionsUI sharingUI = default;
    [SerializeField] private GameObject creatorRoot = default;
    [SerializeField] private TMP_Text creatorLabel = default;

    [Space]
    [SerializeField, LocalizedTextKey(false)] private string customizeChallengeTitleKey = default;
    [SerializeField, LocalizedTextKey(false)] private string dailyChallengeTitleKey = default;
    [SerializeField, LocalizedTextKey(false)] private string sharecodeChallengeTitleFormatKey = default;
    [SerializeField, LocalizedTextKey(false)] private string cantSubmitScoreTwiceConfirmationKey = default;
    [SerializeField, LocalizedTextKey(false)] private string submitChallengeConfirmationKey = default;

    private SaveManager saveManager;
    private StatusEffectManager statusEffectManager;
    private GameStateManager gameStateManager;

    /// <summary>
    /// Dispatched just before a created challenge is submitted to the game state manager.
    /// </summary>
    public Signal submitChallengeSignal = new Signal();

    private RunType challengeType;
    private bool editable;
    /// <summary>
    /// Null until a response or SetChallenge supplies data, and cleared again on every fetch and on
    /// deactivation; CanInitialize refuses to run while it is null.
    /// </summary>
    private ChallengeData challengeData;
    /// <summary>
    /// Set while yesterday's daily challenge is shown. It disables the yesterday button and turns
    /// the back button into a return to today's challenge.
    /// </summary>
    private bool viewingYesterdaysChallenge;


    protected override void Start()
    {
        base.Start();

        DepInjector.AddProvider(this);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        DepInjector.RemoveProvider(this);

        // The class-change listener is added in Initialize only for create mode, and is removed
        // here when the screen goes away.
        detailsUI?.ClassChangedSignal.RemoveListener(HandleClassChangedSignal);
    }

    /// <summary>
    /// An editable challenge puts initial focus on the details editor; a read-only one puts it on
    /// the submit button.
    /// </summary>
    public override IGameUIComponent GetDefaultGameUISelectable()
    {
        if (!editable)
        {
            return submitButton.GetDefaultGameUISelectable();
        }
        else
        {
            return detailsUI.GetDefaultGameUISelectable();
        }
    }

    /// <summary>
    /// Clears challengeData first so the screen can't initialize on stale data before the reply
    /// arrives. The reply goes to HandleChallengeData or HandleNetworkError, either of which may be
    /// ignored if the screen has been closed by then.
    /// </summary>
    public void FetchChallenge(RunType challengeType, string challengeId, bool editable = false, bool yesterdaysChallenge = false)
    {
        this.challengeData = null;
        this.challengeType = challengeType;
        this.editable = editable;
        this.viewingYesterdaysChallenge = yesterdaysChallenge;

        CoreSignals.HideAllTooltips.Dispatch();
        detailsUI.HideChildTooltips();

        // The title shows the plain daily title while loading; Initialize replaces it with the
        // final title for the mode.
        titleLabel.SetTextSafe(dailyChallengeTitleKey.Localize(), interruptTween: true);

        SetLoading(true);

        // Share runs are looked up by sharecode; the sentinel id asks for the current (or
        // yesterday's) daily; any other id is fetched directly.
        if (challengeType == RunType.Share)
        {
            HadesNetworkCaller.GetSharedRun(challengeId, HandleChallengeData, HandleNetworkError);
        }
        else if (challengeId == CURRENT_DAILY_CHALLENGE_ID)
        {
            // Want to play the DLCs that were around on the day of the challenge, not necessarily the DLCs
            // available at this moment.
            HadesNetworkCaller.GetCurrentChallenge(HandleChallengeData, HandleNetworkError, yesterdaysChallenge, queueOfflineRun: true, useDlcAvailableWhenStartingRun: saveManager.IsDlcAvailableWhenStartingRun(DLC.Hellforged));
        }
        else
        {
            HadesNetworkCaller.GetChallenge(challengeId, HandleChallengeData, HandleNetworkError);
        }
    }

    /// <summary>
    /// Takes data already in hand and skips the network, but still goes through
    /// HandleChallengeData, so nothing happens unless the screen is active.
    /// </summary>
    public void SetChallenge(RunType challengeType, ChallengeData challengeData, bool editable = false)
    {
        this.challengeType = challengeType;
        this.editable = editable;
        this.viewingYesterdaysChallenge = false;

        HandleChallengeData(challengeData);
    }

    private void HandleChallengeData(ChallengeData challengeData)
    {
        // Replies that arrive after the screen was closed are dropped, so a late response can't
        // initialize a hidden screen.
        if (screenManager.GetScreenActive(ScreenName.ChallengeDetails))
        {
            this.challengeData = challengeData;
            Log.Debug(LogGroups.Network, $"Setting up ChallengeDetails: {challengeData}");
            TryInitialize(true);
        }
    }

    private void HandleNetworkError(NetworkErrorInformation error)
    {
        if (screenManager.GetScreenActive(ScreenName.ChallengeDetails))
        {
            // The generic load-failed key is passed in so it can be used when the error carries no
            // more specific message.
            string errorLocalizationKey = error.GetResponseLocalizationKey(nameof(Loc.Key.Message_ChallengeLoadFailed));
            screenManager.ShowNotificationDialog(errorLocalizationKey.Localize());
            // Only the spinner is stopped; the details and leaderboard stay hidden from
            // SetLoading, leaving the dialog and the back button.
            loadingSpinner.OrNull()?.Toggle(false);
            SetSubmitting(false);
        }
    }

    /// <summary>
    /// Activation shows the spinner until data arrives. Deactivation drops the challenge so the
    /// next opening can't show it before a new fetch completes.
    /// </summary>
    public override void SetScreenActive(bool active)
    {
        base.SetScreenActive(active);

        if (active)
        {
            SetLoading(true);
        }
        else
        {
            challengeData = null;
        }
    }

    private void GoBackToPreviousScreen()
    {
        screenManager.BackToPreviousScreen(new List<ScreenName> { ScreenName.MainMenu, ScreenName.ChallengeOverview });
    }

    public override ScreenName GetScreenName() => ScreenName.ChallengeDetails;

    public override Hud.State GetHudState() => Hud.State.Minimal;

    /// <summary>
    /// Called as each provider is registered; MapProvider fills whichever manager field matches. A
    /// provider that implements IPlatformServices is also passed to the leaderboard.
    /// </summary>
    public override void NewProviderAvailable(IProvider newProvider)
    {
        base.NewProviderAvailable(newProvider);

        DepInjector.MapProvider<SaveManager>(newProvider, ref saveManager);
        DepInjector.MapProvider<GameStateManager>(newProvider, ref gameStateManager);
        DepInjector.MapProvider<StatusEffectManager>(newProvider, ref statusEffectManager);

        if (newProvider is IPlatformServices platformServices)
        {
            leaderboard.SetPlatformServices(platformServices);
        }
    }

    /// <summary>
    /// Initialization waits for the save and status effect managers plus loaded data. The game
    /// state manager is not checked here, although starting or submitting a run uses it.
    /// </summary>
    protected override bool CanInitialize()
    {
        return base.CanInitialize()
               && saveManager != null
               && statusEffectManager != null
               && challengeData != null;
    }

    protected override void Initialize()
    {
        Log.Verbose(LogGroups.Gameflow, editable ? "Entered Create a Challenge" : $"Entered Challenge Details: {challengeType} - {challengeData.GetSharecodeOrID()}");

        base.Initialize();

        // The initiator's sharecode is stored in the recent sharecodes when it is non-empty. It
        // also feeds the sharecode title and the battle-mode start check below.
        var streamerCode = challengeData.GetInitiatorData().ShareCode;
        if (!string.IsNullOrEmpty(streamerCode))
        {
            saveManager.AddRecentSharecode(streamerCode);
        }

        SetLoading(false);
        SetSubmitting(false);

        detailsUI.SetUp(challengeData.GetStartingConditions(), challengeType, editable, saveManager, statusEffectManager);

        // NOTE: The rest of this function has to do with configuring button/label visibility. This should probably get
        // more composited over time to deal with the edge cases.
        Mode mode = !editable ? challengeType == RunType.Daily ? Mode.DailyChallenge : Mode.SharecodeChallenge : Mode.CreateChallenge;
        RunType runType = ModeToRunType[mode];
        saveManager.SetActiveRunType(runType);

        // True when the saved run is not a daily, or when its id equals this challenge's. Example:
        // the save holds a daily run with id X while today's challenge Y is shown, which gives
        // false, so continuing is not offered.
        bool isWaitingForChallengerAlternate = saveManager.GetRunType() != RunType.Daily || saveManager.GetChallengeOrShareId() == challengeData.GetSharecodeOrID();
        // True only for a battle-mode challenge with a sharecode whose start time is set (later
        // than default DateTime) and already earlier than the current UTC time.
        bool hasStartTimeElapsed = !string.IsNullOrEmpty(streamerCode) && challengeData.GetStartingConditions().IsBattleMode && challengeData.GetStartingConditions().BattleModeStartTime > default(System.DateTime) && challengeData.GetStartingConditions().BattleModeStartTime < System.DateTime.UtcNow;

        // Continuing is offered only when the save has a run of this type and id, the save is not
        // in battle mode, and the check above holds.
        submitButton.Initialize(mode, challengeData.GetEndTime(), saveManager.HasRun(runType, challengeData.GetSharecodeOrID()) && !saveManager.IsBattleMode() && isWaitingForChallengerAlternate, shareCodeBattleModeEnded: hasStartTimeElapsed);

        sharingUI.gameObject.SetActive(mode == Mode.SharecodeChallenge);
        creatorRoot.SetActive(mode == Mode.SharecodeChallenge);
        yesterdaysChallengeButton.gameObject.SetActive(mode == Mode.DailyChallenge);
        yesterdaysChallengeButton.interactable = !viewingYesterdaysChallenge;
        randomizeDetailsButton.gameObject.SetActive(mode == Mode.CreateChallenge);

        // In create mode the indicator follows local DLC availability; otherwise it follows the
        // challenge's own Hellforged flag.
        bool hellforgedAvailable = mode == Mode.CreateChallenge ? saveManager.IsDlcAvailableWhenStartingRun(DLC.Hellforged) : challengeData.GetStartingConditions().IsHellforgedRun;
        dlcHellforgedIndicator.gameObject.SetActive(hellforgedAvailable);

        if (challengeType == RunType.Daily)
        {
            saveManager.SetDailyChallengeLastSeen();
        }

        if (mode == Mode.CreateChallenge)
        {
            titleLabel.SetTextSafe(customizeChallengeTitleKey.Localize(), interruptTween: true);
            leaderboard.gameObject.SetActive(false);

            // In create mode, submitting is enabled only while both classes are chosen; the direct
            // call syncs the button with the initial classes.
            detailsUI.ClassChangedSignal.AddListener(HandleClassChangedSignal);
            HandleClassChangedSignal();
        }
        else
        {
            if (mode == Mode.SharecodeChallenge)
            {
                titleLabel.SetTextSafe(string.Format(sharecodeChallengeTitleFormatKey.Localize(), streamerCode), interruptTween: true);
                creatorLabel.SetTextSafe(challengeData.GetInitiatorData().GetAnalyticsPlayerFriendlyName(), interruptTween: true);

                sharingUI.Initialize(challengeData, screenManager);
            }
            else if (challengeData.GetStartTime() == default) // No time means its a full archive dump, not a daily challenge
            {
                titleLabel.SetTextSafe(dailyChallengeTitleKey.Localize(), interruptTween: true);
            }
            else
            {
                // The start time is converted to the current culture's calendar and shown in that
                // culture's short date pattern ("d").
                var dailyChallengeDate = LocalizationUtil.GetDateTimeFromCultureCalendar(challengeData.GetStartTime());
                string dailyChallengedDateString = dailyChallengeDate.ToString("d", LocalizationUtil.CurrentCulture);
                titleLabel.SetTextSafe($"{dailyChallengeTitleKey.Localize()} - {dailyChallengedDateString}", interruptTween: true);
            }

            leaderboard.gameObject.SetActive(true);
            var classData = saveManager.GetAllGameData().FindClassData(challengeData.GetStartingConditions().Class);
            var subclassData = saveManager.GetAllGameData().FindClassData(challengeData.GetStartingConditions().Subclass);
            leaderboard.Initialize(saveManager, challengeType, challengeData.GetSharecodeOrID(), saveManager.GetAnalyticsUserId(), saveManager.GetAnalyticsUserFriendlyName(), classData, subclassData, screenManager, viewingYesterdaysChallenge);
        }

        // The leaderboard's left-hand navigation reaches the details editor targets and then the
        // submit button.
        var navTargets = detailsUI.GetNavTargetsFromLeft();
        navTargets.Add(submitButton.GetNavTargetsFromLeft());
        leaderboard.SetLeftNavTargets(navTargets);
        // The previous selection is cleared before reselecting, so focus lands on the default
        // selectable for the new content.
        PreviouslySelectedUI = null;
        screenManager.SelectDefaultGameObject(keepCurSelection: true, useCurHighlighted: false, reselect: true);
    }

    /// <summary>
    /// Child widgets get the input first; whatever happens afterwards the method returns true, so
    /// this screen consumes all input.
    /// </summary>
    public override bool ApplyScreenInput(LansaLix.CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        if (detailsUI.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID)) { return true; }
        if (leaderboard.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID)) { return true; }
        if (sharingUI.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID)) { return true; }

        // Cheat, settings and feedback inputs still reach the common handler even though this screen otherwise
        // consumes all input.
        if (triggeredMappingID == InputManager.Controls.Cheat
            || triggeredMappingID == InputManager.Controls.Settings || triggeredMappingID == InputManager.Controls.Feedback)
        {
            screenManager.HandleCommonInputs(triggeredMappingID);
        }

        if (backButton.TryTrigger(triggeredUI, triggeredMappingID))
        {
            // From yesterday's challenge, back reloads today's daily challenge instead of leaving
            // the screen.
            if (viewingYesterdaysChallenge)
            {
                viewingYesterdaysChallenge = false;
                FetchChallenge(RunType.Daily, CURRENT_DAILY_CHALLENGE_ID);
            }
            else
            {
                GoBackToPreviousScreen();
            }
        }
        else if (submitButton.TryTriggerButton(triggeredUI, triggeredMappingID, out var result))
        {
            TrySubmit(result);
        }
        else if (randomizeDetailsButton.TryTrigger(triggeredUI, triggeredMappingID))
        {
            detailsUI.RandomizeDetails();
        }
        else if (yesterdaysChallengeButton.TryTrigger(triggeredUI, triggeredMappingID))
        {
            FetchChallenge(RunType.Daily, CURRENT_DAILY_CHALLENGE_ID, yesterdaysChallenge: true);
        }

        return true;
    }

    /// <summary>
    /// ContinueRun resumes the saved run, after a mod warning if needed. An editable screen asks
    /// for confirmation and then submits the created challenge. Anything else starts a new run
    /// through the leaderboard and mod checks.
    /// </summary>
    private void TrySubmit(SubmitButtonResult result)
    {
        if (result == SubmitButtonResult.ContinueRun)
        {
            if (AppManager.PlatformServices.AreAnyModsNonCosmetic())
            {
                screenManager.ShowConfirmationDialog(Loc.Key.Message_ModWarning_Leaderboard.Localize(), ContinueChallenge);
            }
            else
            {
                ContinueChallenge();
            }
        }
        else if (editable)
        {
            screenManager.ShowConfirmationDialog(submitChallengeConfirmationKey.Localize(), SubmitChallenge);
        }
        else
        {
            // The saved daily run is past its initial sequence and its enabled DLC set differs
            // from the challenge's, so starting would abandon it. SetEquals ignores order:
            // challenge {Hellforged} against save {} differs and triggers the warning.
            if (saveManager.GetRunType() == RunType.Daily && saveManager.GetGameSequence() != SaveData.GameSequence.Initial)
            {
                var challengeDlcs = new HashSet<DLC>(challengeData.GetStartingConditions().EnabledDlcs);
                var saveDlcs = new HashSet<DLC>(saveManager.GetStartingConditions().EnabledDlcs);

                if (!challengeDlcs.SetEquals(saveDlcs))
                {
                    screenManager.ShowConfirmationDialog(Loc.Key.Message_DailyChallenge_InProgress_Warning.Localize(), () =>
                    {
                        // Force a save when the player chooses to ditch their in-progress daily challenge.
                        saveManager.SendToNetwork();

                        CheckForExistingLeaderboardEntry();
                    });

                    // Returns so the rest of the chain runs only from the dialog's confirm
                    // callback.
                    return;
                }
            }

            CheckForExistingLeaderboardEntry();
        }
    }

    private void CheckForExistingLeaderboardEntry()
    {
        // The player already has a leaderboard entry, so a new score can't be submitted; they must
        // confirm before continuing.
        if (leaderboard.hasPlayerEntry)
        {
            screenManager.ShowConfirmationDialog(cantSubmitScoreTwiceConfirmationKey.Localize(), CheckIfModsEnabled);
        }
        else
        {
            CheckIfModsEnabled();
        }
    }

    private void CheckIfModsEnabled()
    {
        if (AppManager.PlatformServices.AreAnyModsNonCosmetic())
        {
            screenManager.ShowConfirmationDialog(Loc.Key.Message_ModWarning_Leaderboard.Localize(), StartChallenge);
        }
        else
        {
            StartChallenge();
        }
    }

    /// <summary>
    /// A battle-mode challenge starts a sharecode battle run with the full data; any other
    /// challenge starts a normal challenge run of the current type.
    /// </summary>
    private void StartChallenge()
    {
        if (challengeData.GetStartingConditions().IsBattleMode)
        {
            gameStateManager.StartSharecodeBattleRun(challengeData);
        }
        else
        {
            Log.Verbose(LogGroups.Gameflow, $"Started challenge: {challengeType} - {challengeData.GetSharecodeOrID()}");

            gameStateManager.StartChallengeRun(challengeType, challengeData);
        }
    }

    private void ContinueChallenge()
    {
        // Resumes the saved run by this challenge's id instead of creating a new one.
        Log.Verbose(LogGroups.Gameflow, $"Continue challenge: {challengeType} - {challengeData.GetSharecodeOrID()}");

        gameStateManager.StartGame(challengeType, challengeData.GetSharecodeOrID());
    }

    /// <summary>
    /// The starting conditions are read from the editor at the moment of submission. The screen
    /// stays in the submitting state until the success callback runs.
    /// </summary>
    private void SubmitChallenge()
    {
        submitChallengeSignal?.Dispatch();

        SetSubmitting(true);
        var startingConditions = detailsUI.GetStartingConditions();
        gameStateManager.SubmitShareChallenge(startingConditions, successCallback: () =>
        {
            SetSubmitting(false);
        });
    }

    /// <summary>
    /// Submitting a created challenge is allowed only while both the main class and the subclass
    /// are set.
    /// </summary>
    private void HandleClassChangedSignal()
    {
        submitButton.SetCanSubmitChallenge(detailsUI.HasValidStartingConditions());
    }

    /// <summary>
    /// While loading, the details and leaderboard are hidden behind the spinner. creatorRoot is
    /// hidden here but not shown again; Initialize sets it for the mode.
    /// </summary>
    private void SetLoading(bool loading)
    {
        detailsUI.gameObject.SetActive(!loading);
        leaderboard.gameObject.SetActive(!loading);
        loadingSpinner.Toggle(loading);

        if (loading)
        {
            creatorRoot.SetActive(false);
        }
    }

    /// <summary>
    /// Both targets are null-checked because this also runs from the network error handler.
    /// </summary>
    private void SetSubmitting(bool submitting)
    {
        if (interactionCanvasGroup != null)
        {
            interactionCanvasGroup.blocksRaycasts = !submitting;
        }

        submitButton.OrNull()?.SetSubmitting(submitting);
    }

    protected override void ResolveSelectedUI()
    {
        detailsUI.ResolveSelectedUI();
    }
}
