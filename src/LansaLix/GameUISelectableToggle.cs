/*
 * A two-state switch button. Setting isOn moves the handle to one edge and dims the label of the
 * inactive state, and Toggle flips the state and plays the matching sound cue.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

namespace LansaLix
{
    public class GameUISelectableToggle : GameUISelectableButton
    {
        [SerializeField]
        private RectTransform handle;

        [SerializeField]
        private TMP_Text onLabel;

        [SerializeField]
        private TMP_Text offLabel;

        [SerializeField]
        private bool _isOn;

        public bool isOn {
            get {
                return _isOn;
            }
            set
            {
                _isOn = value;
                RefreshToggle();
            }
        }

        public bool Toggle() {
            // Goes through the setter, so the visuals refresh before the sound plays.
            isOn = !isOn;
            SoundManager.PlaySfxSignal.Dispatch(isOn ? ToggleOnSFXCue : ToggleOffSFXCue);
            return isOn;
        }

        public void RefreshToggle() {
            if (handle != null) {
                // On puts the pivot and anchors at x=0 (left edge) and off puts them at x=1 (right
                // edge), stretched over the full height.
                var xAnchor = isOn ? 0 : 1;
                handle.pivot = new Vector2(xAnchor, 0.5f);
                handle.anchorMin = new Vector2(xAnchor, 0);
                handle.anchorMax = new Vector2(xAnchor, 1);
            }

            if (onLabel != null) {
                // The active state's label is fully opaque and the other drops to alpha 0.2.
                onLabel.color = ColorUtil.SetAlpha(onLabel.color, isOn ? 1 : DISABLED_TEXT_ALPHA);
            }
            if (offLabel != null) {
                offLabel.color = ColorUtil.SetAlpha(offLabel.color, isOn ? DISABLED_TEXT_ALPHA : 1);
            }
        }

        [SerializeField] private string ToggleOnSFXCue;
        [SerializeField] private string ToggleOffSFXCue;

        const float DISABLED_TEXT_ALPHA = 0.2f;
    }
}
