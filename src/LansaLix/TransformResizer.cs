using System;
using System.Collections.Generic;
using DG.Tweening;
using LansaLix.Logging;
using UnityEngine;

namespace LansaLix
{
    /// <summary>
    /// Moves and resizes its RectTransform between authored layouts: the normal dimensions
    /// (DEFAULT), the alternative dimensions, and a list of named dimensions picked by index or
    /// name. A change is instant, or tweened when a duration is given; without one the component's
    /// own transition duration is used. Tweens are targeted at this component, so DOKill on it stops
    /// them.
    /// </summary>
    public class TransformResizer : MonoBehaviour
    {
        [Serializable]
        public class Dimensions
        {
            public string name;
            public Vector2 anchoredPosition;
            public Vector2 sizeDelta;
            public Vector3 localScale = Vector3.one;
        }

        [SerializeField] private Dimensions _normalDimensions = new Dimensions();
        [SerializeField] private Dimensions _alternativeDimensions = new Dimensions();
        [SerializeField] protected List<Dimensions> storedDimensions = new List<Dimensions>();
        [SerializeField] private float _transitionDuration = 0f;

        private Tween _tween;

        /// <summary>
        /// The normal dimensions.
        /// </summary>
        protected Dimensions DEFAULT => _normalDimensions;

        /// <summary>
        /// Switches between the two authored layouts: the normal dimensions when isNormal, the
        /// alternative ones otherwise. A negative duration means the component's transition duration.
        /// </summary>
        public void ApplyAlternativeDimensions(bool isNormal, float duration = -1f, Ease ease = Ease.Unset, float delay = 0f)
        {
            ApplyDimensions(isNormal ? _normalDimensions : _alternativeDimensions, duration, ease, delay);
        }

        /// <summary>
        /// Applies the stored dimensions at index.
        /// </summary>
        public void ApplyDimensions(int index, float duration = -1f, Ease ease = Ease.Unset, float delay = 0f)
        {
            if (index < 0 || index >= storedDimensions.Count) {
                Log.Warning(LogGroups.UI, $"TransformResizer on {name} has no dimensions {index} ({storedDimensions.Count} stored)");
                return;
            }
            ApplyDimensions(storedDimensions[index], duration, ease, delay);
        }

        /// <summary>
        /// Applies the first stored dimensions with this name; false when there is none.
        /// </summary>
        public bool ApplyDimensions(string dimensionsName, float duration = -1f, Ease ease = Ease.Unset, float delay = 0f)
        {
            foreach (Dimensions dimensions in storedDimensions) {
                if (dimensions.name == dimensionsName) {
                    ApplyDimensions(dimensions, duration, ease, delay);
                    return true;
                }
            }
            return false;
        }

        public void ApplyDimensions(Dimensions dimensions, float duration = -1f, Ease ease = Ease.Unset, float delay = 0f)
        {
            if (dimensions == null) {
                return;
            }

            if (_tween != null) {
                _tween.Kill();
                _tween = null;
            }
            if (duration < 0f) {
                duration = _transitionDuration;
            }

            RectTransform rectTransform = transform as RectTransform;
            if (duration <= 0f && delay <= 0f) {
                SetDimensions(rectTransform, dimensions.anchoredPosition, dimensions.sizeDelta, dimensions.localScale);
                return;
            }

            Vector2 fromPosition = rectTransform != null ? rectTransform.anchoredPosition : (Vector2)transform.localPosition;
            Vector2 fromSize = rectTransform != null ? rectTransform.sizeDelta : Vector2.zero;
            Vector3 fromScale = transform.localScale;
            float progress = 0f;

            _tween = DOTween.To(() => progress, value => {
                progress = value;
                // Unclamped, so eases that overshoot (OutBack) overshoot the layout too.
                SetDimensions(rectTransform,
                    fromPosition + (dimensions.anchoredPosition - fromPosition) * value,
                    fromSize + (dimensions.sizeDelta - fromSize) * value,
                    fromScale + (dimensions.localScale - fromScale) * value);
            }, 1f, duration).SetTarget(this);
            if (ease != Ease.Unset) {
                _tween.SetEase(ease);
            }
            if (delay > 0f) {
                _tween.SetDelay(delay);
            }
            _tween.OnComplete(() => _tween = null);
        }

        private void SetDimensions(RectTransform rectTransform, Vector2 position, Vector2 size, Vector3 scale)
        {
            if (this == null) {
                return;
            }
            if (rectTransform != null) {
                rectTransform.anchoredPosition = position;
                rectTransform.sizeDelta = size;
            }
            else {
                transform.localPosition = new Vector3(position.x, position.y, transform.localPosition.z);
            }
            transform.localScale = scale;
        }
    }
}
