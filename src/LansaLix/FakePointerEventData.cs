using UnityEngine;
using UnityEngine.EventSystems;

namespace LansaLix
{
    /// <summary>
    /// Pointer data made up for a selection that did not come from the pointer (keyboard or
    /// controller), so pointer-enter and pointer-exit listeners can treat it like a hover. Its
    /// position is the screen position of the selected element, when there is one.
    /// </summary>
    public class FakePointerEventData : PointerEventData
    {
        /// <summary>
        /// The selection event this data stands in for.
        /// </summary>
        public BaseEventData SourceEventData { get; }

        public FakePointerEventData(BaseEventData sourceEventData) : base(EventSystem.current)
        {
            SourceEventData = sourceEventData;
            GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            if (selected != null)
            {
                Vector3 selectedPosition = selected.transform.position;
                position = new Vector2(selectedPosition.x, selectedPosition.y);
            }
        }
    }
}
