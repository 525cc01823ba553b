/*
 * Runs the widget for picking a challenge level. It keeps currentLevel within 0..maxLevel, shows
 * the matching covenant description, enables the up and down buttons, and dispatches
 * LevelChangedSignal whenever input changes the level. Initialize reads the current and max levels
 * from the metagame save; SetLevel fixes the max at 25 and also sets icon size and tooltip side.
 * SetRequiredLevel can then pin the level and block changes. Input arrives through
 * ApplyScreenInput, and Update repeats a held button, first after 0.5 s and then every 0.1 s.
 * Every state change ends in RefreshLevelDisplay, which rebuilds all visible parts from the
 * fields.
 */
using System.Collections.Generic;
using LansaLix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CovenantSelectionUI : MonoBehaviour {
    [SerializeField] private AllGameData                 allGameData;
    [SerializeField] private ChallengeCovenantUI         covenantUI;
    [SerializeField] private GameObject                  lockedRoot;
    [SerializeField] private GameObject                  editRoot;
    [SerializeField] private GameObject                  requiredLevelRoot;
    [SerializeField] private GameUISelectableWithNavigation baseSelectableUI;
    [SerializeField, Space] private GameUISelectableButton levelUpButton;
    [SerializeField]        private GameUISelectableButton levelDownButton;
    [SerializeField]        private TMP_Text               levelLabel;
    [SerializeField]        private TMP_Text               descriptionLabel;
    [SerializeField, Space] private TooltipProviderComponent covenantTooltipProvider;
    [SerializeField]        private TooltipSide              covenantTooltipSideWhenEditable;
    [SerializeField]        private TooltipSide              covenantTooltipSideWhenNotEditable;

    [SerializeField, Space, LocalizedTextKey] private string disabledTitleKey;
    [SerializeField, LocalizedTextKey] private string disabledDescriptionKey;
    [SerializeField, LocalizedTextKey] private string disabledDescriptionHellforgedKey;

    /// <summary>
    /// Dispatched with the new level only from AdjustLevel. Initialize, SetLevel and
    /// SetRequiredLevel change the level without dispatching.
    /// </summary>
    public Signal<int> LevelChangedSignal { get; } = new Signal<int>();

    private int currentLevel;
    private int maxLevel;
    /// <summary>
    /// While true, AdjustLevel refuses every change and both buttons are disabled.
    /// </summary>
    private bool hasRequiredLevel;
    private bool editable = true;

    private List<DLC> enabledDlcs;

    public void Initialize(SaveManager saveManager, bool editable) {
        // Unlike SetLevel, this keeps the current icon size and takes the
        // maximum from the save.
        this.editable = editable;
        currentLevel   = saveManager.GetMetagameSave().GetCurrentAscensionLevel();
        maxLevel      = saveManager.GetMetagameSave().GetMaxAscensionLevel();
        // Clears any pin left by an earlier SetRequiredLevel.
        hasRequiredLevel = false;
        this.enabledDlcs = saveManager.GetInstalledAndMetagameEnabledDLCs();
        RefreshLevelDisplay();
    }

    public void SetLevel(int level, bool editable, List<DLC> enabledDlcs) {
        this.editable = editable;
        this.enabledDlcs = enabledDlcs;
        
        ChallengeCovenantDisplayData.IconSize iconSize = editable ? ChallengeCovenantDisplayData.IconSize.Medium : ChallengeCovenantDisplayData.IconSize.Small;
        covenantUI.SetIconSize(iconSize);
        
        covenantTooltipProvider.OrNull()?.SetTooltipSide(editable ? covenantTooltipSideWhenEditable : covenantTooltipSideWhenNotEditable);
        currentLevel = level;
        // Fixed cap matching the 0–25 range allowed for a covenant's ascension level.
        maxLevel = 25;
        hasRequiredLevel = false;
        RefreshLevelDisplay();
    }

    public void SetRequiredLevel(int requiredLevel) {
        // Any value of -1 or below clears the pin and leaves currentLevel as it is. For example,
        // SetRequiredLevel(3) shows level 3 and locks it, and a later SetRequiredLevel(-1) unlocks
        // it at 3.
        hasRequiredLevel = requiredLevel > -1;
        if (hasRequiredLevel) {
            currentLevel = requiredLevel;
        }
        
        RefreshLevelDisplay();
    }

    public int GetLevel() {
        return this.currentLevel;
    }

    //---- IGameUIScreen
    public bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID) {
        if (editable) {
            bool bIsKeyboardAndMouse = InputManager.Inst.currentInputModeUsesNavigation;
            // Both flags are false unless currentInputModeUsesNavigation is set, so the arrow,
            // scroll and hover handling below only acts in that mode.
            bool bIsCovenantUI = bIsKeyboardAndMouse && triggeredUI != null && triggeredUI.IsGameUIComponent(baseSelectableUI);
            bool bIsLevelChangeButton = bIsKeyboardAndMouse && triggeredUI != null && (triggeredUI.IsGameUIComponent(levelDownButton) || triggeredUI.IsGameUIComponent(levelUpButton));

            switch (triggeredMappingID) {
                // Allow "repeat type" buttons to change the level
                case InputManager.Controls.Clicked:
                case InputManager.Controls.Submit: {
                    if (triggeredUI != null) {
                        if (triggeredUI.IsGameUIComponent(levelDownButton)) {
                            // Returning true marks the input as consumed, and false lets it pass
                            // on.
                            AdjustLevel(-1); return true;
                        } else if (triggeredUI.IsGameUIComponent(levelUpButton)) {
                            AdjustLevel(1); return true;
                        }
                    }

                    break;
                }

                case InputManager.Controls.PointerPress: {
                    // A press gesture records the component for Update to repeat, and any other
                    // gesture clears it, which stops the repeat. The countdown is reset either
                    // way, so each new press waits the initial 0.5 s.
                    bool bPressStarted = mapping.gestureID == InputGesture.Pressed;
                    pressedButton = bPressStarted ? triggeredUI : null;
                    holdCountdown = InitialHoldTime;
                    break;
                }

                case InputManager.Controls.Left:
                case InputManager.Controls.Right: {
                    // Handle navigation
                    if (bIsCovenantUI) {
                        int adjust = GetLevelAdjustment(triggeredMappingID);
                        // The input is consumed and the tooltip refreshed only if the level
                        // actually changed. At either end of the range, the input passes through.
                        if (AdjustLevel(adjust)) {
                            ForceCovenantTooltip();
                            return true;
                        }
                    }
                    break;
                }

                // Handle the scroll wheel
                case InputManager.Controls.ScrollUp:
                case InputManager.Controls.ScrollDown: {
                    if ((bIsCovenantUI || bIsLevelChangeButton)) {
                        // Scroll yields ±99, which AdjustLevel clamps, so one tick jumps to 0 or
                        // to maxLevel. For example, from 7 with max 25, ScrollDown gives 106,
                        // which is clamped to 25.
                        int adjust = GetLevelAdjustment(triggeredMappingID);
                        if (AdjustLevel(adjust)) {
                            if (bIsCovenantUI) {
                                ForceCovenantTooltip();
                            }
                            return true;
                        }
                    }
                    break;
                }

                case InputManager.Controls.PointerEnter: {
                    if (bIsCovenantUI) {
                        ForceCovenantTooltip();
                    }
                    break;
                }

                case InputManager.Controls.PointerExit: {
                    if (bIsCovenantUI) {
                        CoreSignals.HideAllTooltips.Dispatch();
                    }
                    break;
                }
            }
        }

        return false;
    }

    private int GetLevelAdjustment(InputManager.Controls control) {
        switch (control) {
            // Adjust one level for navigation and single clicked buttons
            case InputManager.Controls.Left: return -1;
            case InputManager.Controls.Right: return 1;

            // However, the mouse scroll wheel jumps to the end of the range
            case InputManager.Controls.ScrollUp: return -99;
            case InputManager.Controls.ScrollDown: return 99;
        }

        return 0;
    }

    private void ForceCovenantTooltip() {
        // Level 0 has no covenant, so no covenant tooltip is shown.
        if (currentLevel == 0) {
            CoreSignals.HideAllTooltips.Dispatch();

        } else {
            UIElementTooltipManager.ForceTooltipSignal.Dispatch(covenantTooltipProvider, UIElementTooltipManager.ForcedDuration.Persistent);
        }
    }

    private const float InitialHoldTime = 0.5f;
    private const float HoldTime        = 0.1f;

    private float holdCountdown;
    private IGameUIComponent pressedButton;

    //----
    private void Update() {
        // After the first 0.5 s, the level steps once every 0.1 s while the button stays pressed
        // and interactable. The hold ends once that button becomes non-interactable (at 0 or max,
        // the refresh disables it) or when the pressed component is neither button.
        if (pressedButton != null) {
            holdCountdown -= Time.deltaTime;

            if (holdCountdown <= 0) {
                holdCountdown = HoldTime;

                if (pressedButton.IsGameUIComponent(levelDownButton) && levelDownButton.interactable) {
                    AdjustLevel(-1);
                } else if (pressedButton.IsGameUIComponent(levelUpButton) && levelUpButton.interactable) {
                    AdjustLevel(1);
                } else {
                    pressedButton = null;
                }
            }
        }
    }

    private bool AdjustLevel(int amount) {
        if (hasRequiredLevel) {
            return false;
        }
        
        // For example, at level 0 an adjustment of -1 stays at 0, and the method returns false
        // with no signal or refresh.
        int newLevel = Mathf.Clamp(currentLevel + amount, 0, maxLevel);
        if (currentLevel != newLevel) {
            currentLevel = newLevel;
            // The signal fires before the refresh, and GetLevel already returns the new value.
            this.LevelChangedSignal.Dispatch(this.currentLevel);

            RefreshLevelDisplay();
            return true;
        }

        return false;
    }

    private void RefreshLevelDisplay() {
        // A maxLevel of 0 means no covenant is available. In that case the edit root is hidden,
        // and the covenant UI is shown locked or, when lockedRoot exists, swapped for the locked
        // root.
        bool hasCovenantToDisplay = maxLevel > 0;

        editRoot.OrNull()?.SetActive(editable && hasCovenantToDisplay);
        requiredLevelRoot.OrNull()?.SetActive(hasRequiredLevel);

        if (lockedRoot) {
            lockedRoot.SetActive(!hasCovenantToDisplay);
            covenantUI.gameObject.SetActive(hasCovenantToDisplay);
        }

        // The covenant UI shows its own level only when a covenant exists and no edit root is
        // active.
        covenantUI.OrNull()?.SetLevel(currentLevel, this.enabledDlcs, locked: !hasCovenantToDisplay, showLevel: (editRoot == null || !editRoot.activeSelf) && hasCovenantToDisplay);

        if (currentLevel > 0) {
            levelLabel.OrNull()?.SetTextSafe(allGameData.GetChallengeCovenantDisplayData().GetChallengeLevelString(currentLevel), true);
            
            if (descriptionLabel) {
                // Falls back to an empty description when no ascension covenant matches this
                // level.
                var covenant = allGameData.GetAscensionCovenantForLevel(currentLevel);
                
                if (covenant != null) {
                    // Display Hellforged description when enabled
                    bool hellforgedAvailable = LocalizationExtensions.HasTranslation(covenant.HellforgedDescriptionKey);
                    // Same Hellforged rule as the tooltips: the DLC must be enabled and a
                    // translation must exist. Otherwise the description comes from a new
                    // CovenantState.
                    if (enabledDlcs != null && enabledDlcs.Contains(DLC.Hellforged) && hellforgedAvailable) {
                        descriptionLabel.SetTextSafe(covenant.HellforgedDescriptionKey.Localize(), true);
                    } else {
                        descriptionLabel.SetTextSafe(new CovenantState(covenant).GetDescription(), true);
                    }
                } else {
                    descriptionLabel.SetTextSafe("", true);
                }
            }
        } else {
            levelLabel.OrNull()?.SetTextSafe(disabledTitleKey.Localize(), true);

            string descKey = this.disabledDescriptionKey;
            // At level 0, the Hellforged text is chosen from the DLC alone, without the
            // translation check used above.
            if (this.enabledDlcs != null && this.enabledDlcs.Contains(DLC.Hellforged)) {
                descKey = this.disabledDescriptionHellforgedKey;
            }

            descriptionLabel.OrNull()?.SetTextSafe(descKey.Localize(), true);
        }

        if (levelDownButton) {
            // Down is enabled above 0 and up below maxLevel, and both are disabled while a
            // required level pins the value.
            levelDownButton.SetState(currentLevel > 0 && !hasRequiredLevel ? GameUISelectableButton.State.Enabled : GameUISelectableButton.State.Disabled);
        }

        if (levelUpButton) {
            levelUpButton.SetState(currentLevel < maxLevel && !hasRequiredLevel ? GameUISelectableButton.State.Enabled : GameUISelectableButton.State.Disabled);
        }
    }
}
