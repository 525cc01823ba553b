// Stand-in for DOTween (DG.Tweening.Tweener and DG.Tweening.Core.TweenerCore): a tween that drives one
// value through a getter and a setter, from the value it finds when it starts (or the From value) to its
// end value.
using System;
using DG.Tweening.Core.Easing;
using DG.Tweening.Plugins.Core;
using DG.Tweening.Plugins.Options;

namespace DG.Tweening
{
	public abstract class Tweener : Tween
	{
		protected Tweener()
		{
			easeType = DOTween.defaultEaseType;
		}

		/// <summary>Sets a new end value (and duration when above 0) and rewinds the tween without pausing it.
		/// The start value stays the one captured at startup unless snapStartValue is true.</summary>
		public Tweener ChangeEndValue(object newEndValue, float newDuration = -1f, bool snapStartValue = false)
		{
			return DoChangeEndValue(newEndValue, newDuration, snapStartValue);
		}

		internal abstract Tweener DoChangeEndValue(object newEndValue, float newDuration, bool snapStartValue);

		/// <summary>Turns the tween around: the end value becomes the start, the target jumps there now.</summary>
		internal abstract void SetFrom();
	}
}

namespace DG.Tweening.Core
{
	public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct, IPlugOptions
	{
		internal T2 startValue;
		internal T2 endValue;
		internal T2 changeValue;
		internal TPlugOptions plugOptions;
		internal DOGetter<T1> getter;
		internal DOSetter<T1> setter;
		internal readonly TweenPlugin<T1, T2, TPlugOptions> plugin;
		internal bool isFrom;

		internal TweenerCore(DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration, TweenPlugin<T1, T2, TPlugOptions> plugin)
		{
			this.getter = getter;
			this.setter = setter;
			this.endValue = endValue;
			this.duration = duration;
			this.plugin = plugin;
			TweenManager.Add(this);
		}

		internal override bool Startup()
		{
			startupDone = true;
			if (isFrom)
			{
				return true;
			}
			if (TargetMissing())
			{
				return false;
			}
			try
			{
				startValue = plugin.ConvertToStartValue(this, getter());
			}
			catch (Exception)
			{
				return false;
			}
			if (isRelative)
			{
				plugin.SetRelativeEndValue(this);
			}
			plugin.SetChangeValue(this);
			return true;
		}

		internal override void ApplyAt(float loopTime, UpdateMode mode)
		{
			if (TargetMissing())
			{
				return;
			}
			float eased;
			if (duration <= 0f)
			{
				eased = isComplete ? 1f : 0f;
			}
			else
			{
				eased = EaseManager.Evaluate(easeType, loopTime, duration, easeOvershootOrAmplitude, easePeriod);
			}
			try
			{
				setter(plugin.Evaluate(this, eased, IncrementalLoop()));
			}
			catch (Exception e)
			{
				// As DOTween's safe mode: a target that can no longer be set ends the tween.
				if (sequenceParent == null)
				{
					Kill(false);
				}
				else
				{
					UnityEngine.Debug.LogWarning("DOTween: a nested tween could not set its target: " + e.Message);
				}
			}
		}

		internal override Tweener DoChangeEndValue(object newEndValue, float newDuration, bool snapStartValue)
		{
			if (!active || sequenceParent != null)
			{
				return this;
			}
			if (!(newEndValue is T2))
			{
				UnityEngine.Debug.LogWarning("DOTween: ChangeEndValue needs a " + typeof(T2).Name + ", got " + (newEndValue == null ? "null" : newEndValue.GetType().Name));
				return this;
			}
			endValue = (T2)newEndValue;
			isRelative = false;
			if (startupDone)
			{
				if (snapStartValue)
				{
					startValue = plugin.ConvertToStartValue(this, getter());
				}
				plugin.SetChangeValue(this);
			}
			if (newDuration > 0f)
			{
				duration = newDuration;
			}
			DoGoto(0f, UpdateMode.Silent);
			return this;
		}

		internal override void SetFrom()
		{
			if (!active || creationLocked || isFrom)
			{
				return;
			}
			T2 current = plugin.ConvertToStartValue(this, getter());
			startValue = isRelative ? plugin.Add(current, endValue) : endValue;
			endValue = current;
			isFrom = true;
			startupDone = true;
			plugin.SetChangeValue(this);
			setter(plugin.Evaluate(this, 0f, 0));
		}
	}
}
