// Stand-in for DOTween (DG.Tweening.TweenExtensions): controlling and querying a tween.
namespace DG.Tweening
{
	public static class TweenExtensions
	{
		/// <summary>Jumps to the end and fires OnComplete (sequence-inserted callbacks are skipped).
		/// Tweens with infinite loops and nested tweens are left alone.</summary>
		public static void Complete(this Tween t)
		{
			Complete(t, false);
		}

		/// <summary>As Complete; withCallbacks also fires the callbacks inside sequences on the way.</summary>
		public static void Complete(this Tween t, bool withCallbacks)
		{
			if (t == null)
			{
				return;
			}
			t.Complete(withCallbacks ? Tween.UpdateMode.Update : Tween.UpdateMode.Goto);
		}

		/// <summary>Kills the tween (completing it first when complete is true); OnKill fires.</summary>
		public static void Kill(this Tween t, bool complete = false)
		{
			if (t == null)
			{
				return;
			}
			t.Kill(complete);
		}

		public static T Pause<T>(this T t) where T : Tween
		{
			if (t != null && t.active)
			{
				t.isPlaying = false;
			}
			return t;
		}

		/// <summary>Rewinds to the start (and the delay, when includeDelay) and plays again.</summary>
		public static void Restart(this Tween t, bool includeDelay = true, float changeDelayTo = -1f)
		{
			if (t == null || !t.active || t.sequenceParent != null)
			{
				return;
			}
			if (changeDelayTo >= 0f)
			{
				t.delay = changeDelayTo;
			}
			t.Rewind(includeDelay);
			t.isPlaying = true;
		}

		public static bool IsActive(this Tween t)
		{
			return t != null && t.active;
		}

		public static bool IsPlaying(this Tween t)
		{
			return t != null && t.active && t.isPlaying;
		}

		/// <summary>False for a killed tween, as DOTween answers for tweens it no longer knows.</summary>
		public static bool IsComplete(this Tween t)
		{
			return t != null && t.active && t.isComplete;
		}

		public static int CompletedLoops(this Tween t)
		{
			if (t == null || !t.active)
			{
				return 0;
			}
			return t.completedLoops;
		}

		/// <summary>A yield instruction that waits until the tween completes or is killed.</summary>
		public static DOTweenCYInstruction.WaitForCompletion WaitForCompletion(this Tween t)
		{
			return new DOTweenCYInstruction.WaitForCompletion(t);
		}
	}
}
