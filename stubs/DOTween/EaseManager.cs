// Stand-in for DOTween (DG.Tweening.Core.Easing): the ease curves, written from the standard
// Penner equations. Evaluate returns 0 at the start and exactly 1 at the end of the duration.
using System;

namespace DG.Tweening.Core.Easing
{
	public static class EaseManager
	{
		private const float HalfPi = (float)(Math.PI / 2.0);
		private const float TwoPi = (float)(Math.PI * 2.0);

		public static float Evaluate(Ease easeType, float time, float duration, float overshootOrAmplitude, float period)
		{
			if (duration <= 0f || time >= duration)
			{
				return 1f;
			}
			if (time <= 0f)
			{
				return 0f;
			}
			if (easeType == Ease.Unset)
			{
				easeType = DOTween.defaultEaseType == Ease.Unset ? Ease.OutQuad : DOTween.defaultEaseType;
			}
			float t = time / duration;
			float s = overshootOrAmplitude;
			switch (easeType)
			{
				case Ease.Linear:
					return t;
				case Ease.InSine:
					return 1f - (float)Math.Cos(t * HalfPi);
				case Ease.OutSine:
					return (float)Math.Sin(t * HalfPi);
				case Ease.InOutSine:
					return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f);
				case Ease.InQuad:
					return t * t;
				case Ease.OutQuad:
					return -t * (t - 2f);
				case Ease.InOutQuad:
					return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
				case Ease.InCubic:
					return t * t * t;
				case Ease.OutCubic:
				{
					float u = t - 1f;
					return u * u * u + 1f;
				}
				case Ease.InOutCubic:
				{
					if (t < 0.5f)
					{
						return 4f * t * t * t;
					}
					float u = 2f * t - 2f;
					return 0.5f * u * u * u + 1f;
				}
				case Ease.InQuart:
					return t * t * t * t;
				case Ease.OutQuart:
				{
					float u = t - 1f;
					return 1f - u * u * u * u;
				}
				case Ease.InOutQuart:
				{
					if (t < 0.5f)
					{
						return 8f * t * t * t * t;
					}
					float u = t - 1f;
					return 1f - 8f * u * u * u * u;
				}
				case Ease.InQuint:
					return t * t * t * t * t;
				case Ease.OutQuint:
				{
					float u = t - 1f;
					return u * u * u * u * u + 1f;
				}
				case Ease.InOutQuint:
				{
					if (t < 0.5f)
					{
						return 16f * t * t * t * t * t;
					}
					float u = 2f * t - 2f;
					return 0.5f * u * u * u * u * u + 1f;
				}
				case Ease.InExpo:
					return (float)Math.Pow(2.0, 10.0 * (t - 1.0));
				case Ease.OutExpo:
					return 1f - (float)Math.Pow(2.0, -10.0 * t);
				case Ease.InOutExpo:
					if (t < 0.5f)
					{
						return 0.5f * (float)Math.Pow(2.0, 20.0 * t - 10.0);
					}
					return 1f - 0.5f * (float)Math.Pow(2.0, -20.0 * t + 10.0);
				case Ease.InCirc:
					return 1f - (float)Math.Sqrt(1.0 - t * t);
				case Ease.OutCirc:
				{
					float u = t - 1f;
					return (float)Math.Sqrt(1.0 - u * u);
				}
				case Ease.InOutCirc:
				{
					if (t < 0.5f)
					{
						return 0.5f * (1f - (float)Math.Sqrt(1.0 - 4.0 * t * t));
					}
					float u = 2f * t - 2f;
					return 0.5f * ((float)Math.Sqrt(1.0 - u * u) + 1f);
				}
				case Ease.InElastic:
					// The elastic cases take the period as a fraction of the duration and use 0.3
					// (0.45 for InOutElastic) when it is zero or less. DOTween's own elastic ease
					// measures a given period in the same time units as the duration and turns a
					// zero period into 0.3 (or 0.45) times the duration. A zero period therefore
					// gives the same curve in both, while any other period matches only when the
					// duration is 1.
					return 1f - OutElastic(1f - t, s, period > 0f ? period : 0.3f);
				case Ease.OutElastic:
					return OutElastic(t, s, period > 0f ? period : 0.3f);
				case Ease.InOutElastic:
				{
					float p = period > 0f ? period : 0.45f;
					if (t < 0.5f)
					{
						return 0.5f * (1f - OutElastic(1f - 2f * t, s, p));
					}
					return 0.5f * OutElastic(2f * t - 1f, s, p) + 0.5f;
				}
				case Ease.InBack:
					return t * t * ((s + 1f) * t - s);
				case Ease.OutBack:
				{
					float u = t - 1f;
					return u * u * ((s + 1f) * u + s) + 1f;
				}
				case Ease.InOutBack:
				{
					float s2 = s * 1.525f;
					if (t < 0.5f)
					{
						float u = 2f * t;
						return 0.5f * (u * u * ((s2 + 1f) * u - s2));
					}
					float v = 2f * t - 2f;
					return 0.5f * (v * v * ((s2 + 1f) * v + s2) + 2f);
				}
				case Ease.InBounce:
					return 1f - OutBounce(1f - t);
				case Ease.OutBounce:
					return OutBounce(t);
				case Ease.InOutBounce:
					if (t < 0.5f)
					{
						return 0.5f * (1f - OutBounce(1f - 2f * t));
					}
					return 0.5f * OutBounce(2f * t - 1f) + 0.5f;
				default:
					return -t * (t - 2f);
			}
		}

		/// <summary>A decaying sine that ends at 1. The amplitude is at least 1; the period is a
		/// fraction of the duration.</summary>
		private static float OutElastic(float t, float amplitude, float period)
		{
			if (t <= 0f)
			{
				return 0f;
			}
			if (t >= 1f)
			{
				return 1f;
			}
			float a = amplitude;
			float shift;
			if (a < 1f)
			{
				a = 1f;
				shift = period / 4f;
			}
			else
			{
				shift = period / TwoPi * (float)Math.Asin(1f / a);
			}
			return a * (float)Math.Pow(2.0, -10.0 * t) * (float)Math.Sin((t - shift) * TwoPi / period) + 1f;
		}

		private static float OutBounce(float t)
		{
			const float n = 7.5625f;
			const float d = 2.75f;
			if (t < 1f / d)
			{
				return n * t * t;
			}
			if (t < 2f / d)
			{
				t -= 1.5f / d;
				return n * t * t + 0.75f;
			}
			if (t < 2.5f / d)
			{
				t -= 2.25f / d;
				return n * t * t + 0.9375f;
			}
			t -= 2.625f / d;
			return n * t * t + 0.984375f;
		}
	}
}
