using UnityEngine;
using UnityEngine.EventSystems;

namespace LansaLix
{
    /// <summary>
    /// Shows an object (a selection indicator) while the selectable on this GameObject is selected,
    /// and hides it when it is deselected or this component is disabled.
    /// </summary>
    public class ToggleObjectOnSelect : MonoBehaviour, ISelectHandler, IDeselectHandler
    {
        [SerializeField] private GameObject _target;

        public void OnSelect(BaseEventData eventData)
        {
            if (enabled && _target != null) {
                _target.SetActive(true);
            }
        }

        public void OnDeselect(BaseEventData eventData)
        {
            if (_target != null) {
                _target.SetActive(false);
            }
        }

        private void OnDisable()
        {
            if (_target != null) {
                _target.SetActive(false);
            }
        }
    }
}
