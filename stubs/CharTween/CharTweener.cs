// Stand-in for the CharTween plugin (CharTween): per-character DOTween animations on a TextMeshPro
// label. Text is not rendered here, so a CharTweener keeps each character's animated offset, scale
// and colour as plain state; the tweens are real DOTween tweens that run on the frame loop and write
// that state, and they are killed when the tweener is removed.
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace CharTween
{
    public static class CharTweenerUtility
    {
        /// <summary>
        /// The label's CharTweener, added to its GameObject on first use.
        /// </summary>
        public static CharTweener GetCharTweenerUGUI(TextMeshProUGUI text)
        {
            var tweener = text.GetComponent<CharTweener>();
            if (tweener == null)
            {
                tweener = text.gameObject.AddComponent<CharTweener>();
            }
            tweener.Text = text;
            return tweener;
        }

        /// <summary>
        /// Kills the label's character tweens and removes its CharTweener.
        /// </summary>
        public static void RemoveCharTweenerUGUI(this TextMeshProUGUI text)
        {
            var tweener = text.GetComponent<CharTweener>();
            if (tweener != null)
            {
                tweener.KillAll();
                Object.Destroy(tweener);
            }
        }
    }

    public class CharTweener : MonoBehaviour
    {
        private class CharState
        {
            public Vector3 offset;
            public float scale = 1f;
            public Color color;
        }

        private readonly Dictionary<int, CharState> _chars = new Dictionary<int, CharState>();
        private readonly List<Tween> _tweens = new List<Tween>();

        public TextMeshProUGUI Text { get; internal set; }

        public Vector3 GetPositionOffset(int charIndex)
        {
            return Char(charIndex).offset;
        }

        public float GetScale(int charIndex)
        {
            return Char(charIndex).scale;
        }

        public Color GetColor(int charIndex)
        {
            return Char(charIndex).color;
        }

        public float GetAlpha(int charIndex)
        {
            return Char(charIndex).color.a;
        }

        public Tweener DOLocalMoveY(int charIndex, float endValue, float duration)
        {
            var c = Char(charIndex);
            float start = c.offset.y;
            return Track(p => c.offset = new Vector3(c.offset.x, Lerp(start, endValue, p), c.offset.z), duration);
        }

        public Tweener DOAnchorPosY(int charIndex, float endValue, float duration)
        {
            return DOLocalMoveY(charIndex, endValue, duration);
        }

        public Tweener DOAnchorPosX(int charIndex, float endValue, float duration)
        {
            var c = Char(charIndex);
            float start = c.offset.x;
            return Track(p => c.offset = new Vector3(Lerp(start, endValue, p), c.offset.y, c.offset.z), duration);
        }

        public Tweener DOScale(int charIndex, float endValue, float duration)
        {
            var c = Char(charIndex);
            float start = c.scale;
            return Track(p => c.scale = Lerp(start, endValue, p), duration);
        }

        public Tweener DOFade(int charIndex, float endValue, float duration)
        {
            var c = Char(charIndex);
            float start = c.color.a;
            return Track(p => c.color = new Color(c.color.r, c.color.g, c.color.b, Lerp(start, endValue, p)), duration);
        }

        public Tweener DOColor(int charIndex, Color endValue, float duration)
        {
            var c = Char(charIndex);
            Color start = c.color;
            return Track(p => c.color = new Color(Lerp(start.r, endValue.r, p), Lerp(start.g, endValue.g, p),
                                                  Lerp(start.b, endValue.b, p), Lerp(start.a, endValue.a, p)), duration);
        }

        /// <summary>
        /// Shakes around the current offset, fading out towards the end; vibrato is the number of shakes.
        /// </summary>
        public Tweener DOShakePosition(int charIndex, float duration, float strength, int vibrato)
        {
            var c = Char(charIndex);
            Vector3 origin = c.offset;
            return Track(p =>
            {
                float phase = p * Mathf.Max(1, vibrato) * 2f * Mathf.PI;
                float amount = strength * (1f - p);
                c.offset = new Vector3(origin.x + Mathf.Sin(phase) * amount, origin.y + Mathf.Cos(phase * 1.3f) * amount, origin.z);
            }, duration);
        }

        /// <summary>
        /// Moves once round a circle of the given radius that starts at the current offset.
        /// </summary>
        public Tweener DOCircle(int charIndex, float radius, float duration, int pathPoints, PathType pathType, PathMode pathMode)
        {
            var c = Char(charIndex);
            Vector3 origin = c.offset;
            return Track(p =>
            {
                float angle = p * 2f * Mathf.PI;
                c.offset = new Vector3(origin.x + (Mathf.Cos(angle) - 1f) * radius, origin.y + Mathf.Sin(angle) * radius, origin.z);
            }, duration);
        }

        /// <summary>
        /// Keeps a sequence built from this tweener's tweens so it is killed with them.
        /// </summary>
        public void MonitorSequence(Sequence sequence)
        {
            if (sequence != null)
            {
                _tweens.Add(sequence);
            }
        }

        internal void KillAll()
        {
            foreach (var tween in _tweens.ToArray())
            {
                tween.Kill();
            }
            _tweens.Clear();
        }

        private void OnDestroy()
        {
            KillAll();
        }

        private CharState Char(int charIndex)
        {
            if (!_chars.TryGetValue(charIndex, out var state))
            {
                state = new CharState { color = Text != null ? Text.color : Color.white };
                _chars[charIndex] = state;
            }
            return state;
        }

        /// <summary>
        /// A DOTween tween of a 0-to-1 progress that drives the character property.
        /// </summary>
        private Tweener Track(System.Action<float> apply, float duration)
        {
            float progress = 0f;
            Tweener tween = DOTween.To(() => progress, x =>
            {
                progress = x;
                apply(x);
            }, 1f, duration);
            _tweens.Add(tween);
            return tween;
        }

        private static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * t;
        }
    }
}
