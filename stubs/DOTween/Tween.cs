// Stand-in for DOTween (DG.Tweening.Tween): the common state and time logic of tweens and sequences.
// Time moves through DoGoto: delay first, then loops (Restart, Yoyo, Incremental), the ease, and the
// callbacks OnStart, OnUpdate, OnStepComplete, OnComplete and OnKill.
using System;
using DG.Tweening.Core;

namespace DG.Tweening
{
	public abstract class Tween
	{
		/// <summary>How a jump in time treats callbacks.</summary>
		internal enum UpdateMode
		{
			/// <summary>Normal play: every callback fires, sequence callbacks too.</summary>
			Update,
			/// <summary>A jump (Complete, fullPosition): no OnStart, no sequence-inserted callbacks.</summary>
			Goto,
			/// <summary>A rewind: nothing fires.</summary>
			Silent
		}

		internal object id;
		internal object target;
		internal float timeScale = 1f;
		internal bool isIndependentUpdate;

		internal float duration;
		internal int loops = 1;
		internal LoopType loopType = LoopType.Restart;
		internal float delay;
		internal float elapsedDelay;
		internal bool delayComplete = true;

		internal int completedLoops;
		internal bool isComplete;
		internal bool isPlaying;
		internal bool autoKill;
		internal bool startupDone;
		internal bool creationLocked;
		internal bool isRelative;

		internal Ease easeType;
		internal float easeOvershootOrAmplitude = 1.70158f;
		internal float easePeriod;

		internal Sequence sequenceParent;
		/// <summary>Last local time a parent sequence moved this tween to; -1 when not reached yet.</summary>
		internal float nestedLastFull = -1f;

		internal TweenCallback onStart;
		internal TweenCallback onUpdate;
		internal TweenCallback onStepComplete;
		internal TweenCallback onComplete;
		internal TweenCallback onKill;

		/// <summary>False once the tween is killed.</summary>
		public bool active { get; internal set; }

		/// <summary>True once the tween has started playing (after its delay).</summary>
		public bool playedOnce { get; internal set; }

		/// <summary>Time inside the current loop, delay excluded.</summary>
		public float position { get; internal set; }

		/// <summary>Time across all loops, delay excluded. Setting it jumps there.</summary>
		public float fullPosition
		{
			get { return completedLoops * duration + position; }
			set
			{
				if (!active)
				{
					return;
				}
				delayComplete = true;
				elapsedDelay = delay;
				DoGoto(value, UpdateMode.Goto);
				KillIfAutoComplete();
			}
		}

		protected Tween()
		{
			active = true;
			autoKill = DOTween.defaultAutoKill;
			isPlaying = true;
		}

		/// <summary>Loops times duration; one loop for infinite loops.</summary>
		internal float FullDuration
		{
			get { return loops < 0 ? duration : duration * loops; }
		}

		/// <summary>Captures start values (tweeners) before the first move. False when the target is gone.</summary>
		internal abstract bool Startup();

		/// <summary>Moves the animated value (or the nested tweens) to a time inside one loop, direction already resolved.</summary>
		internal abstract void ApplyAt(float loopTime, UpdateMode mode);

		/// <summary>Called when loop number loopIndex ends; sequences bring their nested tweens to the loop's end.</summary>
		internal virtual void FinishLoop(int loopIndex, bool finalLoop, UpdateMode mode)
		{
		}

		internal virtual void OnKilled()
		{
		}

		internal bool TargetMissing()
		{
			UnityEngine.Object unityTarget = target as UnityEngine.Object;
			// Unity's null: a destroyed object compares equal to null.
			return !ReferenceEquals(unityTarget, null) && unityTarget == null;
		}

		/// <summary>One frame of a top-level tween: the delay first, then time.</summary>
		internal void UpdateTop(float deltaTime)
		{
			if (!active || !isPlaying)
			{
				return;
			}
			if (TargetMissing())
			{
				Kill(false);
				return;
			}
			if (!delayComplete)
			{
				elapsedDelay += deltaTime;
				if (elapsedDelay < delay)
				{
					return;
				}
				deltaTime = elapsedDelay - delay;
				elapsedDelay = delay;
				delayComplete = true;
			}
			DoGoto(fullPosition + deltaTime, UpdateMode.Update);
			KillIfAutoComplete();
		}

		internal void KillIfAutoComplete()
		{
			if (active && isComplete && autoKill && sequenceParent == null)
			{
				Kill(false);
			}
		}

		internal void DoGoto(float toFull, UpdateMode mode)
		{
			if (!active)
			{
				return;
			}
			creationLocked = true;
			if (!startupDone)
			{
				if (!Startup())
				{
					if (sequenceParent == null)
					{
						Kill(false);
					}
					return;
				}
			}
			if (duration <= 0f && loops < 0)
			{
				loops = 1;
			}
			if (!playedOnce && mode == UpdateMode.Update)
			{
				playedOnce = true;
				Fire(onStart);
				if (!active)
				{
					return;
				}
			}
			bool wasComplete = isComplete;
			int prevLoops = completedLoops;
			int newLoops;
			float newPos;
			if (duration <= 0f)
			{
				bool done = mode != UpdateMode.Silent || toFull > 0f;
				newLoops = done ? Math.Max(loops, 1) : 0;
				newPos = 0f;
			}
			else
			{
				double target = toFull;
				if (loops >= 0)
				{
					target = Math.Min(target, (double)duration * loops);
				}
				if (target < 0.0)
				{
					target = 0.0;
				}
				long whole = (long)(target / duration);
				if (loops >= 0 && whole >= loops)
				{
					newLoops = loops;
					newPos = duration;
				}
				else
				{
					newLoops = (int)Math.Min(whole, int.MaxValue - 1);
					newPos = (float)(target - (double)newLoops * duration);
					if (newPos < 0f)
					{
						newPos = 0f;
					}
					else if (newPos > duration)
					{
						newPos = duration;
					}
				}
			}
			if (newLoops > prevLoops)
			{
				int k = prevLoops;
				while (k < newLoops)
				{
					bool finalLoop = loops >= 0 && k + 1 >= loops;
					FinishLoop(k, finalLoop, mode);
					if (!active)
					{
						return;
					}
					completedLoops = k + 1;
					position = 0f;
					if (mode != UpdateMode.Silent)
					{
						Fire(onStepComplete);
						if (!active)
						{
							return;
						}
					}
					k++;
					// Long jumps (a loop count of int.MaxValue completed at once) play only the last cycles through.
					if (newLoops - k > 2)
					{
						k = newLoops - 2;
					}
				}
			}
			completedLoops = newLoops;
			position = newPos;
			isComplete = loops >= 0 && completedLoops >= Math.Max(loops, 1);
			ApplyAt(LoopTime(), mode);
			if (!active)
			{
				return;
			}
			if (mode != UpdateMode.Silent)
			{
				Fire(onUpdate);
				if (!active)
				{
					return;
				}
			}
			if (isComplete && !wasComplete)
			{
				isPlaying = false;
				if (mode != UpdateMode.Silent)
				{
					Fire(onComplete);
				}
			}
		}

		/// <summary>The time inside the loop in the loop's own direction (Yoyo runs odd loops backward).</summary>
		internal float LoopTime()
		{
			int loopIndex = isComplete ? Math.Max(loops, 1) - 1 : completedLoops;
			if (loopType == LoopType.Yoyo && loopIndex % 2 == 1)
			{
				return duration - position;
			}
			return position;
		}

		/// <summary>The loop whose values apply (for Incremental loops).</summary>
		internal int IncrementalLoop()
		{
			if (loopType != LoopType.Incremental)
			{
				return 0;
			}
			return isComplete ? Math.Max(loops, 1) - 1 : completedLoops;
		}

		internal void Fire(TweenCallback callback)
		{
			if (callback == null)
			{
				return;
			}
			try
			{
				callback();
			}
			catch (Exception e)
			{
				// As DOTween's safe mode: an error in a callback is reported and the tween goes on.
				UnityEngine.Debug.LogWarning("DOTween: an error inside a tween callback was taken care of: " + e);
			}
		}

		internal void Kill(bool complete)
		{
			if (!active)
			{
				return;
			}
			if (complete && loops >= 0 && !isComplete)
			{
				Complete(UpdateMode.Goto);
				if (!active)
				{
					return;
				}
			}
			active = false;
			isPlaying = false;
			OnKilled();
			Fire(onKill);
		}

		internal void Complete(UpdateMode mode)
		{
			if (!active || loops < 0 || sequenceParent != null)
			{
				return;
			}
			if (!isComplete)
			{
				delayComplete = true;
				elapsedDelay = delay;
				DoGoto(FullDuration, mode);
			}
			KillIfAutoComplete();
		}

		internal void Rewind(bool includeDelay)
		{
			if (!active)
			{
				return;
			}
			isPlaying = false;
			if (includeDelay)
			{
				elapsedDelay = 0f;
				delayComplete = delay <= 0f;
			}
			if (startupDone || fullPosition > 0f || isComplete)
			{
				DoGoto(0f, UpdateMode.Silent);
			}
			isComplete = false;
		}
	}
}
