/*
 * A UI marker that can be tinted, placed from a screen point and pulsed in scale.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace LansaLix
{
    public class GameUISplinePoint : MonoBehaviour
    {
        [SerializeField]
        private Image _sprite;

        RectTransform _rt;

        public void SetColor(Color color) => _sprite.color = color;

        public void SetScreenPosition(RectTransform parent, Vector2 sp, Camera worldCamera)
        {
            _rt = transform as RectTransform;
            // Converts the screen point to a world position on the parent rectangle's plane, as
            // seen from worldCamera.
            RectTransformUtility.ScreenPointToWorldPointInRectangle(parent, sp, worldCamera, out Vector3 position);
            _rt.position = position;
        }

        Vector3 _initialScale;
        const float PulseTime = 0.22f;
        Tween _currentPunchTween;

        public void PulsePoint(float pulseSize)
        {
            // Completing the previous punch first returns its scale to the end of that tween
            // before it is killed, so rapid pulses do not stack.
            _currentPunchTween?.Complete();
            _currentPunchTween?.Kill();
            var pulseScale = new Vector3(pulseSize, pulseSize, pulseSize);
            _currentPunchTween = transform.DOPunchScale(pulseScale, PulseTime, 0, 0.2f);
        }

        private void Start() {
            _initialScale = transform.localScale;
        }
    }
}
