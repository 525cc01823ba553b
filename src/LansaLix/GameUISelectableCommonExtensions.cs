/*
 * Shared pointer and selection handling for game UI selectables, called from their Unity event
 * overrides. Each handler checks that the Selectable is active and interactable before raising a
 * UISignals event. Keyboard or gamepad selection is reported as a fake pointer enter or exit, so
 * listeners see one stream of events. InputManager.curHighlightedByMouse is shared state: pointer
 * enter sets it, and pointer exit, selecting another element or ClearHighlighting release it, so a
 * mouse highlight does not linger on an element that has lost focus.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LansaLix
{
    public static class GameUISelectableCommonExtensions
    {
        public static void OnPointerEnterCommon(this IGameUISelectableCommon common, PointerEventData eventData)
        {
            var s = common.GetSelectable();
            var gameUI = common.GetGameUIComponent();

            if (s.IsActive() && s.IsInteractable())
            {
                UISignals.OnPointerEnter(eventData, gameUI);
                InputManager.curHighlightedByMouse = gameUI;
            }
        }

        public static void OnPointerExitCommon(this IGameUISelectableCommon common, PointerEventData eventData)
        {
            var s = common.GetSelectable();
            var gameUI = common.GetGameUIComponent();

            if (s.IsActive() && s.IsInteractable())
            {
                UISignals.OnPointerExit(eventData, gameUI);
            }

            // Input fields keep their highlight when the pointer leaves; every other selectable
            // drops it here.
            if (!(common is GameUISelectableInputField))
            {
                common.ClearHighlighting();
            }

            if (InputManager.curHighlightedByMouse == gameUI)
            {
                InputManager.curHighlightedByMouse = null;
            }
        }

        public static void OnPointerClickCommon(this IGameUISelectableCommon common, PointerEventData eventData)
        {
            var s = common.GetSelectable();
            var gameUI = common.GetGameUIComponent();

            // Only left-button clicks pass, and only when CoreInput accepts a click at the current
            // time.
            if (s.IsActive() && s.IsInteractable() && CoreInput.CanAcceptClickAtEventTime(Time.time) && eventData.button == PointerEventData.InputButton.Left)
            {
                UISignals.OnPointerClick(eventData, gameUI);
            }
        }

        public static void OnSelectCommon(this IGameUISelectableCommon common, BaseEventData eventData)
        {
            var s = common.GetSelectable();
            var gameUI = common.GetGameUIComponent();

            // Pointer events are skipped here; selections from other input raise a fake enter that
            // wraps the original event data.
            if (!(eventData is PointerEventData) && s.IsActive() && s.IsInteractable())
            {
                UISignals.OnFakePointerEnter(new FakePointerEventData(eventData), gameUI);
            }

            var curHighlight = InputManager.curHighlightedByMouse;
            // Selecting this element while another is still mouse-highlighted clears that other
            // element's highlight, so two elements do not look highlighted at once.
            if (curHighlight != null && curHighlight != gameUI)
            {
                if (curHighlight is IGameUISelectableCommon highlighted)
                {
                    highlighted.ClearHighlighting();
                }
            }
        }

        public static void OnDeselectCommon(this IGameUISelectableCommon common, BaseEventData eventData)
        {
            var s = common.GetSelectable();
            var gameUI = common.GetGameUIComponent();

            if (!(eventData is PointerEventData) && s.IsActive() && s.IsInteractable())
            {
                UISignals.OnFakePointerExit(new FakePointerEventData(eventData), gameUI);
            }

            common.ClearHighlighting();
        }

        public static void ClearHighlighting(this IGameUISelectableCommon common)
        {
            var s = common.GetSelectable();
            var gameUI = common.GetGameUIComponent();

            // Does nothing unless the Selectable exists, is enabled and reports itself
            // highlighted.
            if (s != null && common.IsCurrentlyHighlighted() && s.enabled)
            {
                // Force the animator to reset to the default state by disabling/enabling the component
                s.enabled = false;
                s.enabled = true;

                if (InputManager.curHighlightedByMouse == gameUI)
                {
                    InputManager.curHighlightedByMouse = null;
                }
            }
        }

        /// <summary>
        /// Sets the navigation mode to none if navigatable == false, else use the stored navigation.
        /// </summary>
        public static void ToggleNavigation(this IGameUISelectableCommon common, bool navigatable)
        {
            var s = common.GetSelectable();
            // The cached navigation is read before the assignment below. When the cache is empty
            // it captures the current navigation, so turning navigation off keeps the original for
            // a later restore instead of caching mode None.
            var nav = common.GetCachedNavigation();
            if (navigatable)
            {
                s.navigation = nav;
            }
            else
            {
                s.navigation = new Navigation()
                {
                    mode = Navigation.Mode.None
                };
            }
        }
    }
}
