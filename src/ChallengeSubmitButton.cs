/*
 * Drives the new-run and continue-run buttons on the challenge details screen, along with their
 * labels, a spinner and a daily countdown label. Initialize stores the mode, end time and flags
 * and runs RefreshTimeLeft, which reaches RefreshButtons through ToggleChallengeCountdown whenever
 * the countdown is off or changes state. SetCanSubmitChallenge and SetSubmitting also end in
 * RefreshButtons, which recomputes button visibility, labels and interactability from all stored
 * fields. Update repeats the countdown refresh each frame only while it is active.
 * TryTriggerButton reports which button an input hit as a SubmitButtonResult.
 */
using System;
using LansaLix;
using TMPro;
using UnityEngine;

public class ChallengeSubmitButton : MonoBehaviour
{
    [SerializeField] GameUISelectableButton newRunButton;
    [SerializeField] GameUISelectableButton continueRunButton;
    [SerializeField] TMP_Text newRunButtonLabel;
    [SerializeField] TMP_Text continueRunButtonLabel;
    [SerializeField] Spinner buttonSpinner;

    [SerializeField] TMP_Text timeLeftLabel;

    [Space]
    [SerializeField, LocalizedTextKey] string timeLeftFormatKey;
    [SerializeField, LocalizedTextKey] string startRunButtonKey;
    [SerializeField, LocalizedTextKey] string challengeOverKey;
    [SerializeField, LocalizedTextKey] string submitChallengeKey;

    private ChallengeDetailsScreen.Mode mode;
    /// <summary>
    /// True only in daily mode while time remains; it gates the per-frame refresh in Update.
    /// </summary>
    private bool isChallengeCountdownActive;
    private DateTime challengeEndTime;
    private bool hasContinuableRun;
    private bool shareCodeBattleModeEnded;
    private bool canSubmitChallenge;
    private bool submitting;

    public IGameUIComponent GetDefaultGameUISelectable()
    {
        // Focus starts on the continue button whenever a run can be resumed.
        return hasContinuableRun ? continueRunButton : newRunButton;
    }

    public void Initialize(ChallengeDetailsScreen.Mode mode, DateTime challengeEndTime, bool hasContinuableRun, bool shareCodeBattleModeEnded)
    {
        this.mode = mode;
        this.challengeEndTime = challengeEndTime;
        this.hasContinuableRun = hasContinuableRun;
        this.shareCodeBattleModeEnded = shareCodeBattleModeEnded;

        RefreshTimeLeft();
    }

    public void SetCanSubmitChallenge(bool canSubmitChallenge)
    {
        this.canSubmitChallenge = canSubmitChallenge;
        RefreshButtons();
    }

    public void SetSubmitting(bool submitting)
    {
        this.submitting = submitting;

        buttonSpinner.Toggle(submitting);

        RefreshButtons();
    }

    public bool TryTriggerButton(IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID, out ChallengeDetailsScreen.SubmitButtonResult result)
    {
        var buttonTriggered = false;

        result = ChallengeDetailsScreen.SubmitButtonResult.None;
        // New run is tested first, so if both buttons match, only NewRun is reported.
        if(newRunButton.TryTrigger(triggeredUI, triggeredMappingID))
        {
            buttonTriggered = true;
            result = ChallengeDetailsScreen.SubmitButtonResult.NewRun;
        }
        else if(continueRunButton.TryTrigger(triggeredUI, triggeredMappingID))
        {
            buttonTriggered = true;
            result = ChallengeDetailsScreen.SubmitButtonResult.ContinueRun;
        }

        return buttonTriggered;
    }

    private void Update()
    {
        // Once the countdown stops, Update does nothing more, so the expired state from the last
        // refresh stays on screen.
        if(isChallengeCountdownActive)
        {
            RefreshTimeLeft();
        }
    }

    private void RefreshTimeLeft()
    {
        // Only daily challenges have a countdown; every other mode hides the label and refreshes
        // the buttons.
        var showCountdown = mode == ChallengeDetailsScreen.Mode.DailyChallenge;
        if(!showCountdown)
        {
            ToggleChallengeCountdown(false);
        }
        else
        {
            var active = true;

            var nowUTC = LocalizationUtil.GetUtcFromCultureCalendar();
            var timeLeftSpan = challengeEndTime - nowUTC;
            // The custom "h" specifier gives the hours part without days, so 1 day 2 h 3 min 4 s
            // renders as "2:03:04".
            var timeLeftString = timeLeftSpan.ToString(@"h\:mm\:ss");

            TextMeshProHelper.SetTextSafe(timeLeftLabel, string.Format(timeLeftFormatKey.Localize(), timeLeftString));

            // Zero or negative time left ends the countdown.
            if(timeLeftSpan <= TimeSpan.Zero)
            {
                active = false;
            }

            // While the countdown is active and unchanged, the buttons are left alone, so a
            // per-frame tick only rewrites the label; an expired countdown refreshes the buttons
            // on every call.
            if(active != isChallengeCountdownActive || !active) // Extra case for refresh button state when expired - make obvious
            {
                ToggleChallengeCountdown(active);
            }
        }

    }

    private void ToggleChallengeCountdown(bool active)
    {
        isChallengeCountdownActive = active;
        // The label is hidden whenever the countdown is inactive, which includes all non-daily
        // modes.
        timeLeftLabel.gameObject.SetActive(active);
        RefreshButtons();
    }

    private void RefreshButtons()
    {
        // Create mode never shows the continue button, even with a continuable run.
        var showContinueButton = hasContinuableRun && mode != ChallengeDetailsScreen.Mode.CreateChallenge;
        continueRunButton.gameObject.SetActive(showContinueButton);

        switch(mode)
        {
            case ChallengeDetailsScreen.Mode.CreateChallenge:
            {
                // While submitting, the label is blanked, leaving room for the spinner toggled in
                // SetSubmitting.
                TextMeshProHelper.SetTextSafe(newRunButtonLabel, submitting ? string.Empty : submitChallengeKey.Localize());
                // Needs both conditions: with canSubmitChallenge true but a submit in progress,
                // the button is not interactable.
                newRunButton.interactable = !submitting && canSubmitChallenge;
                break;
            }
            case ChallengeDetailsScreen.Mode.SharecodeChallenge:
            {
                TextMeshProHelper.SetTextSafe(newRunButtonLabel, (shareCodeBattleModeEnded ? challengeOverKey : startRunButtonKey).Localize());
                // An ended share-code battle mode swaps the label to the challenge-over text and
                // disables the button.
                newRunButton.interactable = !shareCodeBattleModeEnded;
                break;
            }
            case ChallengeDetailsScreen.Mode.DailyChallenge:
            {
                // In daily mode the new-run button is hidden when continue is available, so only
                // one of the two shows.
                newRunButton.gameObject.SetActive(!hasContinuableRun);
                TextMeshProHelper.SetTextSafe(newRunButtonLabel, (isChallengeCountdownActive ? startRunButtonKey : challengeOverKey).Localize());
                // An expired daily challenge leaves the new-run button visible but disabled.
                newRunButton.interactable = isChallengeCountdownActive;
                break;
            }
        }
    }

    public UnityEngine.UI.Selectable GetNavTargetsFromLeft()
    {
        // hack navigation from the friends list to skip past the inactive continue button
        return continueRunButton.gameObject.activeSelf ? continueRunButton : newRunButton;
    }
}
