using System.Collections.Generic;
using DG.Tweening;
using LansaLix.Logging;
using UnityEngine;
using UnityEngine.UI;

namespace LansaLix
{
    /// <summary>
    /// Switches a UI graphic (image or text) between authored colours: SetColor picks one by index,
    /// SetAlternativeColor picks between the normal colour (index 0) and the alternative (index 1).
    /// The change is instant, or tweened when a duration is given; without one the component's own
    /// transition duration is used. Tweens are targeted at this component, so DOKill on it stops
    /// them.
    /// </summary>
    public class ColorSwapper : MonoBehaviour
    {
        [SerializeField] private Graphic _target;
        [SerializeField] private List<Color> _colors = new List<Color>();
        [SerializeField] private float _transitionDuration = 0f;

        private Tween _tween;

        private Graphic Target => _target != null ? _target : (_target = GetComponent<Graphic>());

        /// <summary>
        /// useAlternative picks the alternative colour (index 1), otherwise the normal one (0). A
        /// negative duration means the component's transition duration.
        /// </summary>
        public void SetAlternativeColor(bool useAlternative, float duration = -1f, Ease ease = Ease.Unset, float delay = 0f)
        {
            SetColor(useAlternative ? 1 : 0, duration, ease, delay);
        }

        /// <summary>
        /// Shows the colour at index. A negative duration means the component's transition
        /// duration; Ease.Unset keeps DOTween's default ease.
        /// </summary>
        public void SetColor(int index, float duration = -1f, Ease ease = Ease.Unset, float delay = 0f)
        {
            Graphic target = Target;
            if (target == null) {
                Log.Warning(LogGroups.UI, $"ColorSwapper on {name} has no graphic to colour");
                return;
            }
            if (index < 0 || index >= _colors.Count) {
                Log.Warning(LogGroups.UI, $"ColorSwapper on {name} has no colour {index} ({_colors.Count} colours)");
                return;
            }

            KillTween();
            Color to = _colors[index];
            if (duration < 0f) {
                duration = _transitionDuration;
            }

            if (duration <= 0f && delay <= 0f) {
                target.color = to;
                return;
            }

            Color from = target.color;
            float progress = 0f;
            _tween = DOTween.To(() => progress, value => {
                progress = value;
                target.color = Color.Lerp(from, to, value);
            }, 1f, duration).SetTarget(this);
            if (ease != Ease.Unset) {
                _tween.SetEase(ease);
            }
            if (delay > 0f) {
                _tween.SetDelay(delay);
            }
            _tween.OnComplete(() => _tween = null);
        }

        private void OnDestroy()
        {
            KillTween();
        }

        private void KillTween()
        {
            if (_tween != null) {
                _tween.Kill();
                _tween = null;
            }
        }
    }
}
