// Stand-in for DOTween (DG.Tweening.TweenSettingsExtensions): the chainable settings and callbacks of a
// tween, and building sequences.
namespace DG.Tweening
{
	public static class TweenSettingsExtensions
	{
		public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween
		{
			if (t != null && t.active && !t.creationLocked)
			{
				t.autoKill = autoKillOnCompletion;
			}
			return t;
		}

		public static T SetId<T>(this T t, object objectId) where T : Tween
		{
			if (t != null && t.active)
			{
				t.id = objectId;
			}
			return t;
		}

		public static T SetTarget<T>(this T t, object target) where T : Tween
		{
			if (t != null && t.active)
			{
				t.target = target;
			}
			return t;
		}

		/// <summary>With isIndependentUpdate the tween runs on unscaled time.</summary>
		public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
		{
			if (t != null && t.active)
			{
				t.isIndependentUpdate = isIndependentUpdate;
			}
			return t;
		}

		/// <summary>-1 loops forever (a single loop when nested in a sequence).</summary>
		public static T SetLoops<T>(this T t, int loops) where T : Tween
		{
			return SetLoops(t, loops, LoopType.Restart);
		}

		public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
		{
			if (t == null || !t.active || t.creationLocked)
			{
				return t;
			}
			t.loops = loops < -1 ? -1 : (loops == 0 ? 1 : loops);
			t.loopType = loopType;
			return t;
		}

		public static T SetEase<T>(this T t, Ease ease) where T : Tween
		{
			if (t != null && t.active)
			{
				t.easeType = ease;
			}
			return t;
		}

		/// <summary>overshoot is the overshoot of the Back eases (and the amplitude of the Elastic ones).</summary>
		public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween
		{
			if (t != null && t.active)
			{
				t.easeType = ease;
				t.easeOvershootOrAmplitude = overshoot;
			}
			return t;
		}

		/// <summary>The end value is added to the value the target has when the tween starts.</summary>
		public static T SetRelative<T>(this T t) where T : Tween
		{
			if (t != null && t.active && !t.creationLocked)
			{
				t.isRelative = true;
			}
			return t;
		}

		/// <summary>Waits this long before starting (only before the tween has started).</summary>
		public static T SetDelay<T>(this T t, float delay) where T : Tween
		{
			if (t == null || !t.active || t.creationLocked)
			{
				return t;
			}
			t.delay = delay;
			t.elapsedDelay = 0f;
			t.delayComplete = delay <= 0f;
			return t;
		}

		/// <summary>Makes the tween go from the given value to the one the target has now; the target jumps there at once.</summary>
		public static T From<T>(this T t) where T : Tweener
		{
			if (t != null)
			{
				t.SetFrom();
			}
			return t;
		}

		public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
		{
			if (t != null && t.active)
			{
				t.onStart = action;
			}
			return t;
		}

		public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
		{
			if (t != null && t.active)
			{
				t.onUpdate = action;
			}
			return t;
		}

		public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween
		{
			if (t != null && t.active)
			{
				t.onStepComplete = action;
			}
			return t;
		}

		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
		{
			if (t != null && t.active)
			{
				t.onComplete = action;
			}
			return t;
		}

		public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
		{
			if (t != null && t.active)
			{
				t.onKill = action;
			}
			return t;
		}

		/// <summary>Adds the tween at the end of the sequence.</summary>
		public static Sequence Append(this Sequence s, Tween t)
		{
			if (s != null)
			{
				s.AddTween(s.Duration, t);
			}
			return s;
		}

		/// <summary>Adds the tween at the time of the last tween, interval or callback added.</summary>
		public static Sequence Join(this Sequence s, Tween t)
		{
			if (s != null)
			{
				s.AddTween(s.LastInsertTime, t);
			}
			return s;
		}

		public static Sequence Insert(this Sequence s, float atPosition, Tween t)
		{
			if (s != null)
			{
				s.AddTween(atPosition, t);
			}
			return s;
		}

		public static Sequence AppendInterval(this Sequence s, float interval)
		{
			if (s != null)
			{
				s.AddInterval(interval);
			}
			return s;
		}

		public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
		{
			if (s != null)
			{
				s.AddCallback(s.Duration, callback);
			}
			return s;
		}

		public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback)
		{
			if (s != null)
			{
				s.AddCallback(atPosition, callback);
			}
			return s;
		}
	}
}
