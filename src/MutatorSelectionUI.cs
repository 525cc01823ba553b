/*
 * Shows a challenge's list of mutators and, when editable, lets the player add, replace or remove
 * them through a dropdown holding every mutator available to the save. Set turns mutator IDs into
 * states and Refresh rebuilds the slot views, the add button and the count in the title.
 * ApplyScreenInput routes clicks either to the open dropdown or to a slot or the add button.
 * ActivateMutatorSlot records which slot is being edited in editingMutatorIndex before the
 * dropdown opens. SetCurrentMutator and ClearCurrentMutator then use that index to replace, append
 * or remove, and CloseDropdown resets it to -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LansaLix;
using LansaLix.Loading;
using LansaLix.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MutatorSelectionUI : MonoBehaviour
{
    [SerializeField] private TMP_Text titleLabel;
    [SerializeField] private LayoutGroup activeMutatorsLayout;
    [SerializeField] private GameUISelectableButton addMutatorButton;

    [SerializeField, Space(10f)]
    private GameUISelectable mutatorDropdownRoot;
    [SerializeField] private LayoutGroup mutatorDropdownLayout;
    [SerializeField] private GameUISelectableButton clearMutatorButton;
    [SerializeField] private SelectableListNavigationHelper mutatorScrollHelper;

    [SerializeField, LocalizedTextKey, Space(10f)]
    private string titleKey;

    private List<MutatorState> currentMutatorStates;
    private List<MutatorButtonUI> currentMutatorUIs;
    /// <summary>
    /// Built lazily on the first dropdown opening and reused afterwards; only the chosen-state
    /// marks are refreshed on later openings.
    /// </summary>
    private List<MutatorButtonUI> dropdownMutatorUIs;
    private int maxMutators;
    private bool editable;
    /// <summary>
    /// -1 means a new mutator is being added rather than an existing slot replaced.
    /// </summary>
    private int editingMutatorIndex = -1;

    private AllGameData allGameData;
    private SaveManager saveManager;
    private StatusEffectManager statusEffectManager;

    public void Set(List<string> mutatorIDs, bool editable, int maxMutators, AllGameData allGameData, SaveManager saveManager, StatusEffectManager statusEffectManager)
    {
        this.maxMutators = maxMutators;
        this.allGameData = allGameData;
        this.saveManager = saveManager;
        this.statusEffectManager = statusEffectManager;

        // IDs that match no known mutator are logged and skipped, so the list can be shorter than
        // the input.
        currentMutatorStates = new List<MutatorState>(mutatorIDs?.Count ?? 0);

        if (mutatorIDs != null)
        {
            foreach (string mutatorID in mutatorIDs)
            {
                var mutatorData = allGameData.FindMutatorData(mutatorID);
                if (mutatorData == null)
                {
                    Log.Error(LogGroups.Network, $"Backend gave us mutator of ID {mutatorID} but no mutator in game has this ID!");
                    continue;
                }
                currentMutatorStates.Add(new MutatorState(mutatorData));
            }
        }

        this.editable = editable;
        Refresh();
    }

    public List<MutatorState> GetMutators()
    {
        return currentMutatorStates;
    }

    public void GenerateRandomMutators()
    {
        // editingMutatorIndex is normally -1 here, so each state is appended until maxMutators is
        // reached, and any further state is logged and dropped.
        List<MutatorState> mutatorStates = MutatorData.GetRandomMutators(allGameData.GetAllMutatorData(), saveManager, excludeMutatorsDisabledInDailyChallenges: true);

        currentMutatorStates.Clear();
        foreach (MutatorState mutatorState in mutatorStates)
        {
            SetCurrentMutator(mutatorState);
        }
    }

    private void Refresh()
    {
        // The slot views are rebuilt from the state list on every change.
        currentMutatorUIs = GameObjectUtil.PopulateViewList<MutatorState, MutatorButtonUI>(activeMutatorsLayout, currentMutatorStates);
        foreach (MutatorButtonUI mutatorUI in currentMutatorUIs)
        {
            mutatorUI.SetStatusEffectManager(statusEffectManager);
            mutatorUI.ToggleClickable(editable);
        }

        // Keeps the add button after all slots in the layout.
        addMutatorButton.transform.SetAsLastSibling();
        // Hidden once the list is full or read-only; for example, 3 of 3 mutators hides it.
        addMutatorButton.gameObject.SetActive(editable && currentMutatorStates.Count < maxMutators);

        string localizedTitle = titleKey.Localize();
        if (editable)
        {
            // The count is shown only when editable, for example "(2/3)" after the localized
            // title.
            localizedTitle += $" ({currentMutatorStates.Count}/{maxMutators})";
        }
        TextMeshProHelper.SetTextSafe(titleLabel, localizedTitle);
    }

    public bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        // Read-only or hidden instances claim no input.
        if (!editable || !isActiveAndEnabled)
        {
            return false;
        }

        // Check for potential scroll input before other inputs, which could block it.
        if (mutatorScrollHelper && mutatorScrollHelper.ApplyScreenInput(triggeredUI, triggeredMappingID))
        {
            return true;
        }

        switch (triggeredMappingID)
        {
            case InputManager.Controls.Clicked:
            case InputManager.Controls.Submit:
                MutatorButtonUI activatedMutatorUI = triggeredUI?.component.GetComponent<MutatorButtonUI>();
                // While the dropdown is open, every click or submit is consumed, whatever it hit.
                if (mutatorDropdownRoot.gameObject.activeSelf)
                {
                    // Only a dropdown entry that isn't already chosen can be picked.
                    if (activatedMutatorUI != null && !activatedMutatorUI.Chosen && activatedMutatorUI.transform.parent == mutatorDropdownLayout.transform)
                    {
                        SetCurrentMutator(activatedMutatorUI.mutatorState);
                    }
                    else if (triggeredUI != null && triggeredUI.IsGameUIComponent(clearMutatorButton))
                    {
                        ClearCurrentMutator();
                    }
                    else if (triggeredUI == null || !triggeredUI.component.transform.IsChildOf(mutatorDropdownRoot.transform))
                    {
                        // Click on modifier was cleared, already chosen by another modifier, or they clicked outside of the dropdown UI.
                        CloseDropdown();
                    }

                    return true;
                }

                // Clicking an existing slot opens the dropdown to replace that mutator.
                if (activatedMutatorUI != null)
                {
                    ActivateMutatorSlot(activatedMutatorUI);
                    return true;
                }

                if (triggeredUI != null && triggeredUI.IsGameUIComponent(addMutatorButton))
                {
                    ActivateMutatorSlot();
                    return true;
                }
                break;

            case InputManager.Controls.Close:
            case InputManager.Controls.Cancel:
            case InputManager.Controls.Escape:
                if (mutatorDropdownRoot.gameObject.activeSelf)
                {
                    CloseDropdown();
                    return true;
                }
                break;
        }

        return false;
    }

    public IGameUIComponent GetFinalEntry()
    {
        // The last active slot, or null when there is none.
        MutatorButtonUI lastMutatorUI = currentMutatorUIs.FindLast(m => m.gameObject.activeSelf);
        return lastMutatorUI?.Button;
    }

    #region Dropdown UI

    private void ActivateMutatorSlot(MutatorButtonUI mutatorUI = null)
    {
        // With no slot given, IndexOf(null) yields -1, which puts the dropdown in add mode; a
        // slot's own state yields its index for replacement.
        editingMutatorIndex = currentMutatorStates.IndexOf(mutatorUI?.mutatorState);
        ShowDropdown(mutatorUI);
    }

    private void ShowDropdown(MutatorButtonUI activatedMutatorUI)
    {
        mutatorDropdownRoot.gameObject.SetActive(true);

        // The dropdown is aligned horizontally under the clicked slot, or under the add button
        // when adding.
        float dropdownPositionX = activatedMutatorUI?.transform.position.x ?? addMutatorButton.transform.position.x;
        GameObjectUtil.SetPosition(mutatorDropdownRoot.transform, x: dropdownPositionX);

        if (dropdownMutatorUIs.IsNullOrEmpty())
        {
            // Names are sorted first so the dropdown order stays the same across openings.
            var allMutatorStates = allGameData.GetAllMutatorData()
                .OrderBy(m => m.GetName()) // Order alphabetically first so UI is deterministic.
                .Select(m => new MutatorState(m))
                .ToList();
            // Mutators needing DLC that isn't available when starting a run are left out.
            allMutatorStates.RemoveAll(m => !saveManager.IsDlcAvailableWhenStartingRun(m.GetRequiredDLC()));
            dropdownMutatorUIs = GameObjectUtil.PopulateViewList<MutatorState, MutatorButtonUI>(mutatorDropdownLayout, allMutatorStates);
            dropdownMutatorUIs.ForEach(ui => ui.SetStatusEffectManager(statusEffectManager));
        }

        // Marks the mutators already in the list, so that they cannot be picked twice.
        dropdownMutatorUIs.ForEach(ui => ui.ToggleChosenState(HasMutator(ui.mutatorState)));

        // Clear only makes sense when an existing slot is being edited.
        clearMutatorButton.gameObject.SetActive(activatedMutatorUI != null);
    }

    private void CloseDropdown()
    {
        mutatorDropdownRoot.gameObject.SetActive(false);
        editingMutatorIndex = -1;
        // Tooltips opened from dropdown entries would otherwise remain after it hides.
        dropdownMutatorUIs?.ForEach(ui => ui.clearTooltipsSignal.Dispatch());
    }

    private void ClearCurrentMutator()
    {
        // Clear needs an existing slot; in add mode the index is -1 and the clear is logged and
        // refused.
        if (!editingMutatorIndex.INRANGE(0, currentMutatorStates.Count - 1))
        {
            Log.Error(LogGroups.Gameplay, $"Can't edit mutator because index {editingMutatorIndex} is not valid!");
            return;
        }

        currentMutatorStates.RemoveAt(editingMutatorIndex);

        Refresh();
        CloseDropdown();
    }

    private void SetCurrentMutator(MutatorState mutatorState)
    {
        // A valid editing index replaces that slot in place; otherwise the state is appended if
        // there is room.
        if (editingMutatorIndex.INRANGE(0, currentMutatorStates.Count - 1))
        {
            currentMutatorStates[editingMutatorIndex] = mutatorState;
        }
        else if (currentMutatorStates.Count < maxMutators)
        {
            currentMutatorStates.Add(mutatorState);
        }
        else
        {
            Log.Error(LogGroups.Gameplay, "Can't add mutator without exceeding max mutators!");
            return;
        }

        Refresh();
        CloseDropdown();
    }

    private bool HasMutator(MutatorState mutatorState)
    {
        foreach (MutatorState currentMutatorState in currentMutatorStates)
        {
            // Mutators are compared by relic data ID, so separate MutatorState instances of the
            // same mutator count as a match.
            if (currentMutatorState.GetRelicDataID() == mutatorState.GetRelicDataID())
            {
                return true;
            }
        }

        return false;
    }
    #endregion

    /// <summary>
    /// Moves controller selection off targets that have just become inactive after a refresh.
    /// </summary>
    public void ResolveSelectedUI()
    {
        var selectedUI = InputManager.Inst.GetSelectedGameUIComponent();
        if (selectedUI == null)
        {
            return;
        }

        // If we're choosing an inactive slot, default to the adjacent add button instead.
        var selectedMutatorUI = selectedUI.GetUISubComponent<MutatorButtonUI>();
        if (selectedMutatorUI != null && !selectedMutatorUI.gameObject.activeSelf)
        {
            InputManager.Inst.SelectGameUIComponent(addMutatorButton);
            return;
        }

        // If we're one past the end of our active mutator slots (the add button) make sure the "add" button is not selectable.
        if (selectedUI.IsGameUIComponent(addMutatorButton) && !addMutatorButton.gameObject.activeSelf)
        {
            var lastMutatorSlot = currentMutatorUIs.FindLast(b => b.gameObject.activeSelf);
            InputManager.Inst.SelectGameUIComponent(lastMutatorSlot?.Button);
        }
    }
}
