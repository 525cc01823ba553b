/*
 * A dropdown built on the game button. A child list object is shown or hidden from a single open
 * flag, and the option rows are SettableLabel views filled from strings or localized text. Screen
 * input goes through ApplyScreenInput, which toggles the list when the button itself triggers and
 * otherwise handles choosing an option or closing. TryClose closes an open list on outside clicks
 * or cancel keys. A chosen option updates the value label and raises optionChosenSignal with its
 * index and text.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;

namespace LansaLix
{
    public class GameUISelectableDropdown : GameUISelectableButton
    {
        [SerializeField]
        private GameObject dropdownList = null;

        [SerializeField]
        private TMP_Text valueLabel = null;

        /// <summary>
        /// Raised with the chosen entry's index in entries and its text, after the value label has
        /// been updated.
        /// </summary>
        public Signal<int, string> optionChosenSignal = new Signal<int, string>();

        bool open = false;

        List<SettableLabel> entries;

        protected override void Start()
        {
            base.Start();
            // Syncs the list's active state with open, which starts false, so the list begins
            // hidden.
            RefreshListVisibility();
        }

        protected override void DoStateTransition(Selectable.SelectionState state, bool instant)
        {
            base.DoStateTransition(state, instant);
            // A dropdown that stops being interactable is closed, so its list cannot stay open.
            if (!IsInteractable())
            {
                Close();
            }
        }

        public void SetOptions(List<string> values)
        {
            // Entries keep the order of values, which SetIndex and the chosen-option index rely
            // on.
            this.entries = dropdownList.transform.PopulateViewList<string, SettableLabel>(values);
        }

        public void SetOptions(List<TextInLanguage> values)
        {
            this.entries = dropdownList.transform.PopulateViewList<TextInLanguage, SettableLabel>(values);
        }

        public void SetValue(string content) {
            SetValue(new TextInLanguage(content));
        }

        public void SetValue(TextInLanguage content)
        {
            this.valueLabel.SetOverrideLanguage(content.language);
            this.valueLabel.SetTextOrLocKey(content.text);
        }

        public void SetIndex(int index) {
            // Out-of-range indices are ignored and leave the value label unchanged.
            if (this.entries.HasIndex(index)) {
                SetValue(this.entries[index].content);
            }
        }

        public bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
        {
            if (TryTrigger(triggeredUI, triggeredMappingID)) {
                Toggle();
                return true;
            }
            else {
                switch(triggeredMappingID) {
                    case InputManager.Controls.Submit:
                        // Submit only chooses an option when the list is open and the triggered UI
                        // carries a SettableLabel; for example, submitting the second row of
                        // ["Low","Mid","High"] dispatches (1, "Mid").
                        if (triggeredUI != null && open && this.entries != null) {
                            var selectedSettableLabel = triggeredUI.component.GetComponent<SettableLabel>();
                            if (selectedSettableLabel != null) {
                                SoundManager.PlayButtonActivatedSfxSignal.Dispatch(triggeredUI);
                                SetValue(selectedSettableLabel.content);
                                optionChosenSignal.Dispatch(entries.IndexOf(selectedSettableLabel), selectedSettableLabel.content.text);
                                Close();
                                return true;
                            }
                        }
                        break;
                    case InputManager.Controls.Cancel:
                    case InputManager.Controls.Close:
                    case InputManager.Controls.Escape:
                        if (open) {
                            Close();
                            return true;
                        }
                        break;
                }
                // Any other click while the list is open closes it and consumes the input.
                if (mapping.IsID(InputManager.Controls.Clicked) && open) {
                    Close();
                    return true;
                }
                return false;
            }
        }

        public bool TryClose(CoreInputControlMapping mapping, IGameUIComponent triggeredUI) {
            if (open) {
                switch ((InputManager.Controls)mapping.GetID()) {
                    case InputManager.Controls.Clicked:
                        // Clicks on the dropdown itself or on an option row are left for
                        // ApplyScreenInput; any other click closes the list.
                        if (!(triggeredUI != null && (triggeredUI.IsGameUIComponent(this) || triggeredUI.component.GetComponent<SettableLabel>() != null))) {
                            Close();
                            return true;
                        }
                        break;
                    case InputManager.Controls.Cancel:
                    case InputManager.Controls.Close:
                    case InputManager.Controls.Escape:
                        Close();
                        return true;
                }
            }
            return false;
        }

        public void Close()
        {
            open = false;
            RefreshListVisibility();
        }

        void Toggle()
        {
            open = !open;
            RefreshListVisibility();
        }

        void RefreshListVisibility()
        {
            dropdownList.SetActive(open);
        }
    }
}
