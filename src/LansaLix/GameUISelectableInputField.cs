/*
 * A TextMeshPro input field that joins the game's UI selection system. Start finds a sub-component
 * in its children, or else in its parents, and records the caret's color settings. Selecting the
 * field shows the caret, and deselecting hides it by switching to a transparent custom color.
 * Pointer and selection events run the shared common handlers before the base TMP_InputField
 * logic. The interface members report no click mapping, no button audio and always activatable.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LansaLix
{
    public class GameUISelectableInputField : TMP_InputField, IGameUIComponent, IGameUISelectableCommon
    {
        protected IGameUISubComponent _uiSubComponent;

        private bool _isInitialized = false;
        private bool _customCaretColor;
        private Color _caretColor;
        private Color _caretColorInvisible;

        [SerializeField]
        [HideInInspector]
        private Navigation _cachedNavigation;

        protected override void Start()
        {
            base.Start();

            // Outside play mode nothing is looked up and the caret settings stay unrecorded, so
            // SetCaretVisible stays a no-op.
            if (!Application.isPlaying)
            {
                return;
            }

            _uiSubComponent = GetComponentInChildren<IGameUISubComponent>();
            if (_uiSubComponent == null)
            {
                _uiSubComponent = GetComponentInParent<IGameUISubComponent>();
            }

            _customCaretColor = customCaretColor;
            _caretColor = this.caretColor;
            // The hidden caret keeps the original RGB with alpha 0.
            _caretColorInvisible = ColorUtil.SetAlpha(this.caretColor, 0);

            _isInitialized = true;
        }

        public void Clear()
        {
            text = string.Empty;
        }

        private void SetCaretVisible(bool visible)
        {
            // Before Start has recorded the originals there is nothing to restore, so the caret is
            // left untouched.
            if (!_isInitialized)
            {
                return;
            }

            if (visible)
            {
                customCaretColor = _customCaretColor;
                caretColor = _caretColor;
            }
            else
            {
                // Hiding forces a custom caret color, so the transparent color applies even if the
                // field was not using one.
                customCaretColor = true;
                caretColor = _caretColorInvisible;
            }
        }

        public Selectable GetSelectable()
        {
            return this;
        }

        public IGameUIComponent GetGameUIComponent()
        {
            return this;
        }

        public bool IsCurrentlyHighlighted()
        {
            // Only the Highlighted state counts; Pressed does not, unlike
            // GameUISelectableWithNavigation.
            return currentSelectionState == SelectionState.Highlighted;
        }

        public Navigation GetCachedNavigation()
        {
            // A mode of None marks an empty cache, which is how ClearCachedNavigation leaves it;
            // in that case the current navigation is captured and kept.
            if (_cachedNavigation.mode != Navigation.Mode.None)
            {
                return _cachedNavigation;
            }
            return _cachedNavigation = this.navigation;
        }

        public Navigation ClearCachedNavigation()
        {
            return _cachedNavigation = (_cachedNavigation = new Navigation());
        }

        public Component component => this;

        public bool IsGameUIComponent(IGameUIComponent other)
        {
            return this == other;
        }

        public T GetUISubComponent<T>() where T : class, IGameUISubComponent
        {
            return _uiSubComponent as T;
        }

        public bool HasUISubComponent<T>() where T : class, IGameUISubComponent
        {
            return _uiSubComponent != null && _uiSubComponent is T;
        }

        public InputManager.Controls GetOnClickedMappingID()
        {
            return InputManager.Controls.NONE;
        }

        public bool IsOnClickedMappingID(InputManager.Controls type)
        {
            return false;
        }

        public SoundManager.ButtonAudioType GetButtonHighlightedAudioType()
        {
            return SoundManager.ButtonAudioType.NONE;
        }

        public SoundManager.ButtonAudioType GetButtonSelectedAudioType()
        {
            return SoundManager.ButtonAudioType.NONE;
        }

        public string GetButtonSelectedCustomTrigger()
        {
            return null;
        }

        public bool CanBeActivated()
        {
            return true;
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            // Pointer hover is ignored unless the input device mode is mouse, so neither the
            // common handler nor the base highlight runs.
            if (InputManager.Inst.currentInputDeviceMode == InputDeviceType.Mouse)
            {
                this.OnPointerEnterCommon(eventData);
                base.OnPointerEnter(eventData);
            }
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            this.OnPointerExitCommon(eventData);
            base.OnPointerExit(eventData);
        }

        public override void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
        {
            this.OnPointerClickCommon(eventData);
            base.OnPointerClick(eventData);
        }

        public override void OnSelect(UnityEngine.EventSystems.BaseEventData eventData)
        {
            this.OnSelectCommon(eventData);
            base.OnSelect(eventData);
            // The caret is shown after base.OnSelect and hidden after base.OnDeselect, so it
            // tracks focus.
            SetCaretVisible(true);
        }

        public override void OnDeselect(UnityEngine.EventSystems.BaseEventData eventData)
        {
            this.OnDeselectCommon(eventData);
            base.OnDeselect(eventData);
            SetCaretVisible(false);
        }
    }
}
