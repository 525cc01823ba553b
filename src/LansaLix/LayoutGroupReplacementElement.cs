using UnityEngine;
using UnityEngine.UI;

namespace LansaLix
{
    /// <summary>
    /// Stands in front of a layout group so screens can switch automatic layout off while they
    /// position or animate the children by hand, and back on to lay them out again.
    /// </summary>
    public class LayoutGroupReplacementElement : MonoBehaviour
    {
        [SerializeField] private LayoutGroup _layoutGroup;

        private LayoutGroup Group => _layoutGroup != null ? _layoutGroup : (_layoutGroup = GetComponent<LayoutGroup>());

        /// <summary>
        /// Turns the layout group on and lays the children out at once.
        /// </summary>
        public void EnableLayoutGroup()
        {
            LayoutGroup group = Group;
            if (group == null) {
                return;
            }
            group.enabled = true;
            if (transform is RectTransform rectTransform) {
                LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
            }
        }

        /// <summary>
        /// Turns the layout group off; the children keep their current places.
        /// </summary>
        public void DisableLayoutGroup()
        {
            LayoutGroup group = Group;
            if (group != null) {
                group.enabled = false;
            }
        }
    }
}
