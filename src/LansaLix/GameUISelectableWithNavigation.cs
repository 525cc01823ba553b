/*
 * A plain Selectable that joins the game's UI selection and explicit navigation systems. Start
 * finds a sub-component in its children, or else in its parents. Pointer and selection events are
 * ignored while the object is inactive in the hierarchy; otherwise they run the shared common
 * handlers before the base Selectable logic. Navigation is cached lazily so it can be switched off
 * and restored, and SetNavigation resets that cache. Clicks are raised directly to UISignals, and
 * releasing the pointer calls InputManager to deselect the event system object.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LansaLix
{
    public class GameUISelectableWithNavigation : Selectable, IGameUIComponent, IGameUISelectableCommon, IExplicitNavElement
    {
        /// <summary>
        /// Returned by GetButtonHighlightedAudioType, which subclasses may override.
        /// </summary>
        [SerializeField] SoundManager.ButtonAudioType _onHighlightedAudio;

        protected IGameUISubComponent _uiSubComponent;

        public Component component => this;
        
        [SerializeField]
        [HideInInspector]
        private Navigation _cachedNavigation;

        public Navigation GetCachedNavigation()
        {
            // A cache with mode None counts as empty, so the current navigation is captured on
            // first use.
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

        public void SetNavigation(Navigation nav)
        {
            // Emptying the cache first makes the next GetCachedNavigation capture nav instead of
            // the old navigation, so ToggleNavigation(true) restores the new value.
            _cachedNavigation = new Navigation();
            this.navigation = nav;
        }

        protected override void Start()
        {
            base.Start();

            _uiSubComponent = GetComponentInChildren<IGameUISubComponent>();
            if (_uiSubComponent == null)
            {
                _uiSubComponent = GetComponentInParent<IGameUISubComponent>();
            }
        }

        public Selectable GetSelectable()
        {
            return this;
        }

        public Selectable GetNavigationTarget(NavigationGroup.Direction direction)
        {
            // Always returns itself, whatever the direction.
            return this;
        }

        public IGameUIComponent GetGameUIComponent()
        {
            return this;
        }

        public bool CanBeNavigated()
        {
            // Requires an active, interactable object whose navigation mode is not None.
            return gameObject != null &&
                   gameObject.activeInHierarchy &&
                   interactable &&
                   navigation.mode != Navigation.Mode.None;
        }

        public bool IsCurrentlyHighlighted()
        {
            // Pressed counts as highlighted too, so ClearHighlighting also resets a pressed
            // element.
            return currentSelectionState == SelectionState.Highlighted || currentSelectionState == SelectionState.Pressed;
        }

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

        public virtual SoundManager.ButtonAudioType GetButtonHighlightedAudioType()
        {
            return _onHighlightedAudio;
        }
        public virtual SoundManager.ButtonAudioType GetButtonSelectedAudioType()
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
            // Hover only registers in mouse input device mode and while the object is active.
            if (gameObject.activeInHierarchy && InputManager.Inst.currentInputDeviceMode == InputDeviceType.Mouse)
            {
                this.OnPointerEnterCommon(eventData);
                base.OnPointerEnter(eventData);
            }
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            if (gameObject.activeInHierarchy)
            {
                this.OnPointerExitCommon(eventData);
                base.OnPointerExit(eventData);
            }
        }

        public override void OnSelect(BaseEventData eventData)
        {
            if (gameObject.activeInHierarchy)
            {
                this.OnSelectCommon(eventData);
                base.OnSelect(eventData);
            }
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            if (gameObject.activeInHierarchy)
            {
                this.OnDeselectCommon(eventData);
                base.OnDeselect(eventData);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Requires an active object, a click that CoreInput accepts at the current time, and
            // the left button; the signal is raised with this element.
            if (gameObject.activeInHierarchy && CoreInput.CanAcceptClickAtEventTime(Time.time) && eventData.button == PointerEventData.InputButton.Left)
            {
                UISignals.OnPointerClick(eventData, this);
            }
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            base.OnPointerUp(eventData);
            // Called after base.OnPointerUp, so the base release processing finishes before
            // InputManager's deselect call.
            InputManager.Inst.DeselectedEventSystemGameObject();
        }
    }
}
