// Stand-in for DOTween (DG.Tweening.Plugins): how each kind of value is read, made relative and
// interpolated. Interpolation is a*(1-p)+b*p, so p = 1 gives the end value exactly.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening.Plugins.Core
{
	internal abstract class TweenPlugin<T1, T2, TPlugOptions> where TPlugOptions : struct, IPlugOptions
	{
		internal abstract T2 ConvertToStartValue(TweenerCore<T1, T2, TPlugOptions> t, T1 value);

		internal abstract T2 Add(T2 a, T2 b);

		internal virtual void SetRelativeEndValue(TweenerCore<T1, T2, TPlugOptions> t)
		{
			t.endValue = Add(t.startValue, t.endValue);
		}

		internal abstract void SetChangeValue(TweenerCore<T1, T2, TPlugOptions> t);

		/// <summary>The value at eased progress p of loop number incrementalLoop (0 unless the loops are Incremental).</summary>
		internal abstract T1 Evaluate(TweenerCore<T1, T2, TPlugOptions> t, float p, int incrementalLoop);

		internal static float Lerp(float a, float b, float p)
		{
			return a * (1f - p) + b * p;
		}
	}

	internal sealed class FloatPlugin : TweenPlugin<float, float, FloatOptions>
	{
		internal static readonly FloatPlugin Instance = new FloatPlugin();

		internal override float ConvertToStartValue(TweenerCore<float, float, FloatOptions> t, float value)
		{
			return value;
		}

		internal override float Add(float a, float b)
		{
			return a + b;
		}

		internal override void SetChangeValue(TweenerCore<float, float, FloatOptions> t)
		{
			t.changeValue = t.endValue - t.startValue;
		}

		internal override float Evaluate(TweenerCore<float, float, FloatOptions> t, float p, int incrementalLoop)
		{
			float shift = t.changeValue * incrementalLoop;
			float v = Lerp(t.startValue + shift, t.endValue + shift, p);
			return t.plugOptions.snapping ? (float)Math.Round(v) : v;
		}
	}

	internal sealed class Vector3Plugin : TweenPlugin<Vector3, Vector3, VectorOptions>
	{
		internal static readonly Vector3Plugin Instance = new Vector3Plugin();

		internal override Vector3 ConvertToStartValue(TweenerCore<Vector3, Vector3, VectorOptions> t, Vector3 value)
		{
			return value;
		}

		internal override Vector3 Add(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		internal override void SetChangeValue(TweenerCore<Vector3, Vector3, VectorOptions> t)
		{
			t.changeValue = new Vector3(t.endValue.x - t.startValue.x, t.endValue.y - t.startValue.y, t.endValue.z - t.startValue.z);
		}

		internal override Vector3 Evaluate(TweenerCore<Vector3, Vector3, VectorOptions> t, float p, int incrementalLoop)
		{
			Vector3 s = t.startValue;
			Vector3 e = t.endValue;
			Vector3 c = t.changeValue;
			float x = Lerp(s.x + c.x * incrementalLoop, e.x + c.x * incrementalLoop, p);
			float y = Lerp(s.y + c.y * incrementalLoop, e.y + c.y * incrementalLoop, p);
			float z = Lerp(s.z + c.z * incrementalLoop, e.z + c.z * incrementalLoop, p);
			if (t.plugOptions.snapping)
			{
				x = (float)Math.Round(x);
				y = (float)Math.Round(y);
				z = (float)Math.Round(z);
			}
			switch (t.plugOptions.axisConstraint)
			{
				case AxisConstraint.X:
				{
					// Only one axis moves; the others keep what the target has now (another tween may drive them).
					Vector3 current = t.getter();
					current.x = x;
					return current;
				}
				case AxisConstraint.Y:
				{
					Vector3 current = t.getter();
					current.y = y;
					return current;
				}
				case AxisConstraint.Z:
				{
					Vector3 current = t.getter();
					current.z = z;
					return current;
				}
				default:
					return new Vector3(x, y, z);
			}
		}
	}

	internal sealed class ColorPlugin : TweenPlugin<Color, Color, ColorOptions>
	{
		internal static readonly ColorPlugin Instance = new ColorPlugin();

		internal override Color ConvertToStartValue(TweenerCore<Color, Color, ColorOptions> t, Color value)
		{
			return value;
		}

		internal override Color Add(Color a, Color b)
		{
			return new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a);
		}

		internal override void SetChangeValue(TweenerCore<Color, Color, ColorOptions> t)
		{
			Color s = t.startValue;
			Color e = t.endValue;
			t.changeValue = new Color(e.r - s.r, e.g - s.g, e.b - s.b, e.a - s.a);
		}

		internal override Color Evaluate(TweenerCore<Color, Color, ColorOptions> t, float p, int incrementalLoop)
		{
			Color s = t.startValue;
			Color e = t.endValue;
			Color c = t.changeValue;
			float k = incrementalLoop;
			float a = Lerp(s.a + c.a * k, e.a + c.a * k, p);
			if (t.plugOptions.alphaOnly)
			{
				// A fade keeps the colour the target has now and only moves its alpha.
				Color current = t.getter();
				current.a = a;
				return current;
			}
			return new Color(Lerp(s.r + c.r * k, e.r + c.r * k, p), Lerp(s.g + c.g * k, e.g + c.g * k, p), Lerp(s.b + c.b * k, e.b + c.b * k, p), a);
		}
	}

	/// <summary>Rotations tween their euler angles; in Fast mode each axis takes the short way round.</summary>
	internal sealed class QuaternionPlugin : TweenPlugin<Quaternion, Vector3, QuaternionOptions>
	{
		internal static readonly QuaternionPlugin Instance = new QuaternionPlugin();

		internal override Vector3 ConvertToStartValue(TweenerCore<Quaternion, Vector3, QuaternionOptions> t, Quaternion value)
		{
			return value.eulerAngles;
		}

		internal override Vector3 Add(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		internal override void SetChangeValue(TweenerCore<Quaternion, Vector3, QuaternionOptions> t)
		{
			Vector3 change = new Vector3(t.endValue.x - t.startValue.x, t.endValue.y - t.startValue.y, t.endValue.z - t.startValue.z);
			if (t.plugOptions.rotateMode == RotateMode.Fast && !t.isRelative)
			{
				change = new Vector3(Shortest(change.x), Shortest(change.y), Shortest(change.z));
			}
			t.changeValue = change;
		}

		private static float Shortest(float degrees)
		{
			degrees %= 360f;
			if (degrees > 180f)
			{
				degrees -= 360f;
			}
			else if (degrees < -180f)
			{
				degrees += 360f;
			}
			return degrees;
		}

		internal override Quaternion Evaluate(TweenerCore<Quaternion, Vector3, QuaternionOptions> t, float p, int incrementalLoop)
		{
			if (p >= 1f && incrementalLoop == 0)
			{
				return Quaternion.Euler(t.endValue);
			}
			Vector3 s = t.startValue;
			Vector3 c = t.changeValue;
			float f = incrementalLoop + p;
			return Quaternion.Euler(new Vector3(s.x + c.x * f, s.y + c.y * f, s.z + c.z * f));
		}
	}

	/// <summary>Shakes and punches: the value runs through a list of offsets from where the target
	/// was, equally spaced in time, and the last offset is zero, so it ends where it started.</summary>
	internal sealed class OffsetPathPlugin : TweenPlugin<Vector3, Vector3[], Vector3ArrayOptions>
	{
		internal static readonly OffsetPathPlugin Instance = new OffsetPathPlugin();

		internal override Vector3[] ConvertToStartValue(TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> t, Vector3 value)
		{
			return new Vector3[] { value };
		}

		internal override Vector3[] Add(Vector3[] a, Vector3[] b)
		{
			return a;
		}

		internal override void SetRelativeEndValue(TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> t)
		{
		}

		internal override void SetChangeValue(TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> t)
		{
		}

		internal override Vector3 Evaluate(TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> t, float p, int incrementalLoop)
		{
			Vector3 origin = t.startValue[0];
			Vector3[] offsets = t.endValue;
			int count = offsets.Length;
			float f = p * count;
			int index = (int)Math.Floor(f);
			Vector3 offset;
			if (count == 0 || index >= count)
			{
				return origin;
			}
			if (index < 0)
			{
				offset = new Vector3(0f, 0f, 0f);
			}
			else
			{
				Vector3 from = index == 0 ? new Vector3(0f, 0f, 0f) : offsets[index - 1];
				Vector3 to = offsets[index];
				float q = f - index;
				offset = new Vector3(Lerp(from.x, to.x, q), Lerp(from.y, to.y, q), Lerp(from.z, to.z, q));
			}
			Vector3 v = new Vector3(origin.x + offset.x, origin.y + offset.y, origin.z + offset.z);
			if (t.plugOptions.snapping)
			{
				v = new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z));
			}
			return v;
		}
	}
}
