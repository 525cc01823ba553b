// Stand-in for Unity's UI package (UnityEngine.EventSystems): ExecuteEvents, which sends an event to every component
// of a GameObject that implements the handler interface and is active and enabled.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Unlike Unity's ExecuteEvents, there is no ExecuteHierarchy, GetEventHandler or
    /// CanHandleEvent, and no functors for scroll, move, submit, cancel or update-selected events,
    /// so an event reaches only the GameObject it is given.
    /// </summary>
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static T ValidateEventData<T>(BaseEventData data) where T : class
        {
            T result = data as T;
            if (result == null && data != null)
            {
                throw new ArgumentException("Invalid type: " + data.GetType() + " passed to event expecting " + typeof(T));
            }
            return result;
        }

        private static readonly EventFunction<IPointerEnterHandler> s_PointerEnterHandler =
            (handler, data) => handler.OnPointerEnter(ValidateEventData<PointerEventData>(data));
        private static readonly EventFunction<IPointerExitHandler> s_PointerExitHandler =
            (handler, data) => handler.OnPointerExit(ValidateEventData<PointerEventData>(data));
        private static readonly EventFunction<IPointerDownHandler> s_PointerDownHandler =
            (handler, data) => handler.OnPointerDown(ValidateEventData<PointerEventData>(data));
        private static readonly EventFunction<IPointerUpHandler> s_PointerUpHandler =
            (handler, data) => handler.OnPointerUp(ValidateEventData<PointerEventData>(data));
        private static readonly EventFunction<IPointerClickHandler> s_PointerClickHandler =
            (handler, data) => handler.OnPointerClick(ValidateEventData<PointerEventData>(data));
        private static readonly EventFunction<IBeginDragHandler> s_BeginDragHandler =
            (handler, data) => handler.OnBeginDrag(ValidateEventData<PointerEventData>(data));
        private static readonly EventFunction<IDragHandler> s_DragHandler =
            (handler, data) => handler.OnDrag(ValidateEventData<PointerEventData>(data));
        private static readonly EventFunction<IEndDragHandler> s_EndDragHandler =
            (handler, data) => handler.OnEndDrag(ValidateEventData<PointerEventData>(data));
        private static readonly EventFunction<IDropHandler> s_DropHandler =
            (handler, data) => handler.OnDrop(ValidateEventData<PointerEventData>(data));
        private static readonly EventFunction<ISelectHandler> s_SelectHandler =
            (handler, data) => handler.OnSelect(data);
        private static readonly EventFunction<IDeselectHandler> s_DeselectHandler =
            (handler, data) => handler.OnDeselect(data);

        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get { return s_PointerEnterHandler; } }
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get { return s_PointerExitHandler; } }
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get { return s_PointerDownHandler; } }
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get { return s_PointerUpHandler; } }
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get { return s_PointerClickHandler; } }
        public static EventFunction<IBeginDragHandler> beginDragHandler { get { return s_BeginDragHandler; } }
        public static EventFunction<IDragHandler> dragHandler { get { return s_DragHandler; } }
        public static EventFunction<IEndDragHandler> endDragHandler { get { return s_EndDragHandler; } }
        public static EventFunction<IDropHandler> dropHandler { get { return s_DropHandler; } }
        public static EventFunction<ISelectHandler> selectHandler { get { return s_SelectHandler; } }
        public static EventFunction<IDeselectHandler> deselectHandler { get { return s_DeselectHandler; } }

        /// <summary>
        /// Calls the functor on each handler T of the target. Returns true if at least one handler received it.
        /// A handler that throws is logged and the others still run.
        /// </summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            List<T> handlers = GetHandlers<T>(target);
            foreach (T handler in handlers)
            {
                try
                {
                    functor(handler, eventData);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            return handlers.Count > 0;
        }

        /// <summary>
        /// Builds a new list on each call where Unity fills a pooled one; the components chosen are
        /// the same.
        /// </summary>
        private static List<T> GetHandlers<T>(GameObject target) where T : IEventSystemHandler
        {
            List<T> handlers = new List<T>();
            if (target == null || !target.activeInHierarchy) return handlers;

            foreach (Component component in target.GetComponents<Component>())
            {
                if (component == null || !(component is T)) continue;
                Behaviour behaviour = component as Behaviour;
                if (behaviour != null && !behaviour.isActiveAndEnabled) continue;
                handlers.Add((T)(object)component);
            }
            return handlers;
        }
    }
}
