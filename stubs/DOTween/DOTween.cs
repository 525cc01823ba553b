// Stand-in for DOTween (DG.Tweening.DOTween and DOVirtual): the static entry points that create, count
// and kill tweens.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
	public static class DOTween
	{
		/// <summary>Ease given to new tweeners (and used for Ease.Unset).</summary>
		public static Ease defaultEaseType = Ease.OutQuad;

		public static bool defaultAutoKill = true;

		/// <summary>Global speed of every tween.</summary>
		public static float timeScale = 1f;

		public static void SetTweensCapacity(int tweenersCapacity, int sequencesCapacity)
		{
			TweenManager.SetCapacity(tweenersCapacity + sequencesCapacity);
		}

		/// <summary>Kills the tweens whose target or id is targetOrId; returns how many.</summary>
		public static int Kill(object targetOrId, bool complete = false)
		{
			return TweenManager.KillBy(targetOrId, complete);
		}

		public static DG.Tweening.Sequence Sequence()
		{
			return new DG.Tweening.Sequence();
		}

		public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
		{
			return new TweenerCore<float, float, FloatOptions>(getter, setter, endValue, duration, FloatPlugin.Instance);
		}

		public static TweenerCore<Color, Color, ColorOptions> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
		{
			return new TweenerCore<Color, Color, ColorOptions>(getter, setter, endValue, duration, ColorPlugin.Instance);
		}
	}

	public static class DOVirtual
	{
		/// <summary>Calls back once the delay has passed (in unscaled time unless ignoreTimeScale is false).
		/// Completing the returned tween early calls back too.</summary>
		public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
		{
			DG.Tweening.Sequence s = DOTween.Sequence();
			s.AddInterval(delay);
			s.onStepComplete = callback;
			s.isIndependentUpdate = ignoreTimeScale;
			return s;
		}

		/// <summary>Tweens a virtual float from one value to another, handing each value to the callback.</summary>
		public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
		{
			float value = from;
			return DOTween.To(() => value, delegate(float x)
			{
				value = x;
				if (onVirtualUpdate != null)
				{
					try
					{
						onVirtualUpdate(x);
					}
					catch (System.Exception e)
					{
						Debug.LogWarning("DOTween: an error inside a tween callback was taken care of: " + e);
					}
				}
			}, to, duration);
		}
	}
}
