/*
 * Lets the player set up a run with hand-picked mutators, with one chosen challenge, or with
 * neither. A three-value state drives the panel: Options shows the two entry buttons, while
 * CustomRun and SpChallenge show an info panel that lists the mutators as relic icons beside edit
 * and cancel buttons. Input opens a selection dialog and switches the state. The dialogs report
 * back through signals handled here, which update the stored mutator ids or challenge and
 * recompute the state. Other code reads the result through HasCustomizedRun, GetCustomMutatorIds
 * and GetChallengeData, and learns of changes through OptionsChangedSignal.
 */
using LansaLix;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SpMutatorOptionsUI : MonoBehaviour
{
    [SerializeField] private AllGameData allGameData;

	[SerializeField] private GameObject optionButtonsRoot;
	[SerializeField] private GameUISelectableButton mutatorsButton;
    [SerializeField] private GameUISelectableButton spChallengesButton;

    [Space]
    [SerializeField] private GameObject mutatorInfoRoot;
    [SerializeField] private TMP_Text titleLabel;
    [SerializeField] private TMP_Text challengeNameLabel;
    [SerializeField] private GameObject challengeCompleteCheckmark;
    [SerializeField] private GameObject divineChallengeCompleteCheckmark;
    [SerializeField] private LayoutGroup mutatorLayout;

    [Space]
    [SerializeField] private GameUISelectableButton editButton;
    [SerializeField] private GameUISelectableButton cancelButton;

    [SerializeField] private MutatorSelectionDialog mutatorSelectionDialog;
    [SerializeField] private SpChallengeSelectionDialog challengeSelectionDialog;

    private MetagameSaveData metagameSave;
    private SaveManager saveManager;

    private enum State
    {
        Options,
        CustomRun,
        SpChallenge
    }
    private State state;
    /// <summary>
    /// Kept by SetState so that ResolveSelectedUI can send focus back to the entry button of the
    /// state that was just left.
    /// </summary>
    private State prevState;

    private bool challengesUnlocked;
    private bool mutatorsUnlocked;

    /// <summary>
    /// Set to null in Initialize when mutators are locked.
    /// </summary>
    private List<string> mutatorIds = new List<string>();

    private SpChallengeData challengeData;

    public Signal OptionsChangedSignal { get; } = new Signal();

    private void Start()
    {
        // The close signals of both dialogs go to the same handler, which recomputes the state;
        // OnDestroy removes exactly these four listeners.
        mutatorSelectionDialog.MutatorsChosenSignal.AddListener(HandleMutatorsChosen);
        mutatorSelectionDialog.DialogClosedSignal.AddListener(HandleDialogClosed);
        challengeSelectionDialog.ChallengeChosenSignal.AddListener(HandleChallengeChosen);
        challengeSelectionDialog.DialogClosedSignal.AddListener(HandleDialogClosed);
        
    }

    private void OnDestroy()
    {
        mutatorSelectionDialog.MutatorsChosenSignal.RemoveListener(HandleMutatorsChosen);
        mutatorSelectionDialog.DialogClosedSignal.RemoveListener(HandleDialogClosed);
        challengeSelectionDialog.ChallengeChosenSignal.RemoveListener(HandleChallengeChosen);
        challengeSelectionDialog.DialogClosedSignal.RemoveListener(HandleDialogClosed);
    }

    public void Initialize(MetagameSaveData metagameSave, SaveManager setSaveManager)
	{
        this.metagameSave = metagameSave;
        saveManager = setSaveManager;

        // Mutators count as unlocked once the maximum ascension level read from the save is above
        // zero.
        mutatorsUnlocked = metagameSave.GetMaxAscensionLevel(false) > 0;
        challengesUnlocked = metagameSave.IsFeatureUnlocked(MetagameSaveData.UnlockedFeature.SpChallenges);
        SetButtonStates(false);
        
        var challengeId = metagameSave.GetSpChallengeId();
        // Saved challenge and mutator choices are restored only for features that are unlocked, so
        // a locked feature can never put the panel into its state.
        challengeData = challengesUnlocked ? allGameData.FindSpChallengeData(challengeId) : null;
        mutatorIds = mutatorsUnlocked ? metagameSave.lastSelectedMutatorIDs : null;

        RefreshState();
    }

    /// <summary>
    /// forceDisabled turns both entry buttons off; otherwise each stays interactable but shows
    /// Disabled while its feature is locked.
    /// </summary>
    public void SetButtonStates(bool forceDisabled)
	{
		mutatorsButton.interactable = !forceDisabled;
		spChallengesButton.interactable = !forceDisabled;

		if(forceDisabled)
		{
			mutatorsButton.SetState(GameUISelectableButton.State.Disabled, false);
			spChallengesButton.SetState(GameUISelectableButton.State.Disabled, false);
		}
		else
		{
            mutatorsButton.SetState(mutatorsUnlocked ? GameUISelectableButton.State.Enabled : GameUISelectableButton.State.Disabled, false);
            spChallengesButton.SetState(challengesUnlocked ? GameUISelectableButton.State.Enabled : GameUISelectableButton.State.Disabled, false);
        }
	}

    public bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        // Trashing a mutator (only while the dialog is open)
        if(state == State.CustomRun && mutatorSelectionDialog.IsOpen && triggeredMappingID == InputManager.Controls.Submit)
        {
            // A Submit on a relic icon in the info panel removes that mutator; the icons' buttons
            // are interactable only in this same case.
            var relicIcon = triggeredUI?.component.GetComponent<RelicIconUI>();
            if(relicIcon)
            {
                RemoveMutator(relicIcon.CurrentRelicId);
                return true;
            }
        }
        
        // Open dialogs receive input before the entry, edit and cancel buttons do.
        if(mutatorSelectionDialog.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID)) return true;
        if(challengeSelectionDialog.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID)) return true;

        // The edit button opens whichever dialog matches the current state. Open runs before
        // SetState so that SetState's dialogOpen check sees the dialog's new state.
        if(mutatorsButton.TryTrigger(triggeredUI, triggeredMappingID)
            || (state == State.CustomRun && editButton.TryTrigger(triggeredUI, triggeredMappingID)))
        {
            mutatorSelectionDialog.Open(mutatorIds, saveManager);
            SetState(State.CustomRun);
            return true;
        }
        if(spChallengesButton.TryTrigger(triggeredUI, triggeredMappingID)
            || (state == State.SpChallenge && editButton.TryTrigger(triggeredUI, triggeredMappingID)))
        {
            challengeSelectionDialog.Open(challengeData, metagameSave, saveManager);
            SetState(State.SpChallenge);
            return true;
        }
        if(cancelButton.TryTrigger(triggeredUI, triggeredMappingID))
        {
            Cancel();
            return true;
        }

        return false;
    }

    public bool HasCustomizedRun()
    {
        // True only in CustomRun with at least one mutator id, so an empty list counts as not
        // customized.
        return state == State.CustomRun && !IEnumerableUtility.IsNullOrEmpty(mutatorIds);
    }

    public List<string> GetCustomMutatorIds()
    {
        // Outside their own state these getters return null, so a run started from another state
        // does not use stale mutator ids or a stale challenge.
        if(state != State.CustomRun) return null;
        return mutatorIds;
    }

    public SpChallengeData GetChallengeData()
    {
        if(state != State.SpChallenge) return null;
        return challengeData;
    }

    private void HandleMutatorsChosen(List<string> chosenMutators)
    {
        mutatorIds = chosenMutators;
        RefreshMutators();
        OptionsChangedSignal.Dispatch();
    }

    private void RemoveMutator(string mutatorId)
    {
        // An open dialog is reopened so that it gets the shortened list, and tooltips are hidden
        // because the icon that showed one may have been removed.
        mutatorIds?.Remove(mutatorId);
        CoreSignals.HideAllTooltips.Dispatch();
        if(mutatorSelectionDialog.IsOpen)
        {
            mutatorSelectionDialog.Open(mutatorIds, saveManager);
        }
        RefreshMutators();
        OptionsChangedSignal.Dispatch();
    }

    private void HandleDialogClosed()
    {
        // Closing a dialog without making a choice falls back to Options, unless a challenge or
        // mutators are still set.
        RefreshState();
    }

    private void HandleChallengeChosen(SpChallengeData challengeData)
    {
        this.challengeData = challengeData;
        RefreshState();
        OptionsChangedSignal.Dispatch();
    }

    private void Cancel()
    {
        mutatorSelectionDialog.Close();
        challengeSelectionDialog.Close();
        // Both choices are emptied, so the RefreshState call that follows always ends in Options.
        mutatorIds?.Clear();
        challengeData = null;
        RefreshState();
        OptionsChangedSignal.Dispatch();
    }

    /// <summary>
    /// A set challenge wins over set mutators; disallowMutatorInfoState blocks CustomRun, so with
    /// no challenge the panel goes to Options.
    /// </summary>
    private void RefreshState(bool disallowMutatorInfoState = false)
    {
        if(challengesUnlocked && challengeData != null)
        {
            SetState(State.SpChallenge);
        }
        else if(mutatorsUnlocked && !IEnumerableUtility.IsNullOrEmpty(mutatorIds) && !disallowMutatorInfoState)
        {
            SetState(State.CustomRun);
        }
        else
        {
            SetState(State.Options);
        }
    }

    private void SetState(State newState)
    {
        prevState = state;
        state = newState;
        // Options shows only the entry buttons; the two other states share the info panel and are
        // told apart by which title label is visible.
        optionButtonsRoot.SetActive(state == State.Options);
        mutatorInfoRoot.SetActive(state != State.Options);
        if(state != State.Options)
        {
            RefreshMutators();
            titleLabel.gameObject.SetActive(state == State.CustomRun);
            challengeNameLabel.gameObject.SetActive(state == State.SpChallenge);
            if(state == State.SpChallenge)
            {
                challengeNameLabel.SetTextSafe(challengeData?.GetName());

                bool isChallengeComplete = challengeData != null && metagameSave.HasCompletedSpChallenge(challengeData.GetID());
                // The divine checkmark replaces the normal one, and it counts only while the DLC
                // is toggled on.
                bool isDivineChallengeComplete = metagameSave.IsDlcToggledOn(DLC.Hellforged) && challengeData != null && metagameSave.HasCompletedSpChallengeWithDivineVictory(challengeData.GetID());
                challengeCompleteCheckmark.SetActive(isChallengeComplete && !isDivineChallengeComplete);
                divineChallengeCompleteCheckmark.SetActive(isDivineChallengeComplete);
            }
            else
            {
                challengeCompleteCheckmark.SetActive(false);
                divineChallengeCompleteCheckmark.SetActive(false);
            }
        }

        bool dialogOpen = mutatorSelectionDialog.IsOpen || challengeSelectionDialog.IsOpen;
        editButton.interactable = !dialogOpen;
        cancelButton.interactable = !dialogOpen;

        ResolveSelectedUI();
    }

    private void RefreshMutators()
    {
        List<RelicData> relics = null;
        if(state == State.CustomRun)
        {
            // In Options no list is built, and a null list is passed to PopulateViewList.
            relics = mutatorIds?.Select(id => (RelicData)allGameData.FindMutatorData(id)).ToList();
        }
        else if(state == State.SpChallenge)
        {
            relics = challengeData?.GetMutators().Select(m => (RelicData)m).ToList();
        }

        var mutatorIcons = GameObjectUtil.PopulateViewList<RelicData, RelicIconUI>(mutatorLayout, relics);
        foreach(var mutatorIcon in mutatorIcons)
        {
            mutatorIcon.SetStatusEffectManager(StatusEffectManager.Instance);
            var button = mutatorIcon.GetComponent<Button>();
            if(button)
            {
                // Icons are clickable only while the mutator dialog is open in CustomRun, which
                // matches the removal case in ApplyScreenInput.
                button.interactable = state == State.CustomRun && mutatorSelectionDialog.IsOpen;
            }
        }
    }

    /// <summary>
    /// Moves focus off buttons that the new state hides. Focus on edit or cancel goes back to the
    /// mutators button if the state just left was CustomRun, and to the challenges button
    /// otherwise. Focus on either entry button goes to the edit button. Nothing happens when
    /// nothing is selected.
    /// </summary>
    public void ResolveSelectedUI()
    {
        var selectedUIComponent = InputManager.Inst.GetSelectedGameUIComponent();
        if(selectedUIComponent == null) return;

        if(state == State.Options)
        {
            if(selectedUIComponent.IsGameUIComponent(editButton) || selectedUIComponent.IsGameUIComponent(cancelButton))
            {
                var targetButton = prevState == State.CustomRun ? mutatorsButton : spChallengesButton;
                InputManager.Inst.SelectGameUIComponent(targetButton);
            }
        }
        else
        {
            if(selectedUIComponent.IsGameUIComponent(mutatorsButton) || selectedUIComponent.IsGameUIComponent(spChallengesButton))
            {
                InputManager.Inst.SelectGameUIComponent(editButton);
            }
        }
    }
}
