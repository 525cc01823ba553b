// Stand-in for DOTween (DG.Tweening.ShortcutExtensions): tweens on a Transform (position, scale,
// rotation, shake, punch) and on a Material, and DOKill. Each shortcut's tween has the object as target,
// so DOKill and DOTween.Kill find it.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		private static readonly System.Random shakeRandom = new System.Random();

		internal static TweenerCore<Vector3, Vector3, VectorOptions> Vector3Tween(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration, AxisConstraint axis, bool snapping)
		{
			TweenerCore<Vector3, Vector3, VectorOptions> t = new TweenerCore<Vector3, Vector3, VectorOptions>(getter, setter, endValue, duration, Vector3Plugin.Instance);
			t.plugOptions.axisConstraint = axis;
			t.plugOptions.snapping = snapping;
			t.target = target;
			return t;
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return Vector3Tween(target, () => target.position, x => target.position = x, endValue, duration, AxisConstraint.None, snapping);
		}

		/// <summary>As DOMove; isLocal moves the local position instead.</summary>
		public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration, bool isLocal, bool snapping = false)
		{
			if (isLocal)
			{
				return DOLocalMove(target, endValue, duration, snapping);
			}
			return DOMove(target, endValue, duration, snapping);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return Vector3Tween(target, () => target.position, x => target.position = x, new Vector3(endValue, 0f, 0f), duration, AxisConstraint.X, snapping);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return Vector3Tween(target, () => target.position, x => target.position = x, new Vector3(0f, endValue, 0f), duration, AxisConstraint.Y, snapping);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return Vector3Tween(target, () => target.localPosition, x => target.localPosition = x, endValue, duration, AxisConstraint.None, snapping);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return Vector3Tween(target, () => target.localPosition, x => target.localPosition = x, new Vector3(endValue, 0f, 0f), duration, AxisConstraint.X, snapping);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return Vector3Tween(target, () => target.localPosition, x => target.localPosition = x, new Vector3(0f, endValue, 0f), duration, AxisConstraint.Y, snapping);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveZ(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return Vector3Tween(target, () => target.localPosition, x => target.localPosition = x, new Vector3(0f, 0f, endValue), duration, AxisConstraint.Z, snapping);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
		{
			return Vector3Tween(target, () => target.localScale, x => target.localScale = x, endValue, duration, AxisConstraint.None, false);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
		{
			return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleX(this Transform target, float endValue, float duration)
		{
			return Vector3Tween(target, () => target.localScale, x => target.localScale = x, new Vector3(endValue, 0f, 0f), duration, AxisConstraint.X, false);
		}

		private static TweenerCore<Quaternion, Vector3, QuaternionOptions> RotationTween(Transform target, DOGetter<Quaternion> getter, DOSetter<Quaternion> setter, Vector3 endValue, float duration, RotateMode mode)
		{
			TweenerCore<Quaternion, Vector3, QuaternionOptions> t = new TweenerCore<Quaternion, Vector3, QuaternionOptions>(getter, setter, endValue, duration, QuaternionPlugin.Instance);
			t.plugOptions.rotateMode = mode;
			t.target = target;
			return t;
		}

		public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			return RotationTween(target, () => target.rotation, x => target.rotation = x, endValue, duration, mode);
		}

		public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			return RotationTween(target, () => target.localRotation, x => target.localRotation = x, endValue, duration, mode);
		}

		private static Tweener OffsetPathTween(Transform target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3[] offsets, float duration, bool snapping)
		{
			TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> t = new TweenerCore<Vector3, Vector3[], Vector3ArrayOptions>(getter, setter, offsets, duration, OffsetPathPlugin.Instance);
			t.plugOptions.snapping = snapping;
			t.target = target;
			return t;
		}

		/// <summary>Random offsets of up to strength, about vibrato per second, fading out when fadeOut,
		/// ending where the target was. randomness is the spread in degrees between two shakes.</summary>
		private static Vector3[] ShakeOffsets(float duration, float strength, int vibrato, float randomness, bool fadeOut)
		{
			// The point count is vibrato per second of duration, at least two, with the last point
			// zero. This rounds where DOTween truncates: vibrato 10 over 0.37 seconds gives 4
			// points here and 3 in DOTween. The directions come from System.Random, so seeding
			// UnityEngine.Random, which DOTween's shakes draw on, does not make them repeat.
			int count = Math.Max(2, (int)Math.Round(vibrato * Math.Max(duration, 0f)));
			Vector3[] offsets = new Vector3[count];
			double angle;
			lock (shakeRandom)
			{
				angle = shakeRandom.NextDouble() * 360.0;
			}
			for (int i = 0; i < count - 1; i++)
			{
				float size = fadeOut ? strength * (1f - (float)i / (count - 1)) : strength;
				double elevation;
				lock (shakeRandom)
				{
					angle += 180.0 + (shakeRandom.NextDouble() * 2.0 - 1.0) * randomness;
					elevation = (shakeRandom.NextDouble() * 2.0 - 1.0) * Math.PI / 2.0;
				}
				double rad = angle * Math.PI / 180.0;
				offsets[i] = new Vector3((float)(Math.Cos(rad) * Math.Cos(elevation)) * size, (float)(Math.Sin(rad) * Math.Cos(elevation)) * size, (float)Math.Sin(elevation) * size);
			}
			offsets[count - 1] = new Vector3(0f, 0f, 0f);
			return offsets;
		}

		public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
		{
			return OffsetPathTween(target, () => target.localPosition, x => target.localPosition = x, ShakeOffsets(duration, strength, vibrato, randomness, fadeOut), duration, snapping);
		}

		public static Tweener DOShakeScale(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
		{
			return OffsetPathTween(target, () => target.localScale, x => target.localScale = x, ShakeOffsets(duration, strength, vibrato, randomness, fadeOut), duration, false);
		}

		/// <summary>Scale pushed by punch and springing back vibrato times (elasticity scales the swings back
		/// past the start), ending at the start scale.</summary>
		public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
		{
			// The swing count is vibrato plus one, whatever the duration. DOTween's punch takes
			// vibrato per second of duration, at least two. So a 0.5 second punch with vibrato 10
			// makes 11 swings here and 5 in DOTween.
			int swings = Math.Max(0, vibrato) + 1;
			Vector3[] offsets = new Vector3[swings + 1];
			for (int i = 0; i < swings; i++)
			{
				float size = (1f - (float)i / swings) * (i % 2 == 0 ? 1f : -Mathf.Clamp01(elasticity));
				offsets[i] = new Vector3(punch.x * size, punch.y * size, punch.z * size);
			}
			offsets[swings] = new Vector3(0f, 0f, 0f);
			return OffsetPathTween(target, () => target.localScale, x => target.localScale = x, offsets, duration, false);
		}

		public static TweenerCore<Color, Color, ColorOptions> DOColor(this Material target, Color endValue, string property, float duration)
		{
			// There is no check that the material has the property. DOTween's DOColor with a
			// property name logs a missing material property and returns null instead of a tween.
			TweenerCore<Color, Color, ColorOptions> t = DOTween.To(() => target.GetColor(property), x => target.SetColor(property, x), endValue, duration);
			t.target = target;
			return t;
		}

		public static TweenerCore<float, float, FloatOptions> DOFloat(this Material target, float endValue, string property, float duration)
		{
			// As in DOColor, a missing property is not checked here, whereas DOTween logs it and
			// returns null.
			TweenerCore<float, float, FloatOptions> t = DOTween.To(() => target.GetFloat(property), x => target.SetFloat(property, x), endValue, duration);
			t.target = target;
			return t;
		}

		/// <summary>Kills the tweens on this component (completing them first when complete); returns how many.</summary>
		public static int DOKill(this Component target, bool complete = false)
		{
			return DOTween.Kill(target, complete);
		}

		public static int DOKill(this Material target, bool complete = false)
		{
			return DOTween.Kill(target, complete);
		}
	}
}
