/*
 * Wraps a DOTween tween in Unity custom yield instructions so a coroutine can wait on it. Unity
 * polls keepWaiting every frame and resumes the coroutine once it returns false. Each instruction
 * stops waiting once its tween is no longer active, so a killed tween does not stall the
 * coroutine.
 */
using UnityEngine;

namespace DG.Tweening
{
	public static class DOTweenCYInstruction
	{
		public class WaitForCompletion : CustomYieldInstruction
		{
			private readonly Tween t;

			public override bool keepWaiting => t.active && !TweenExtensions.IsComplete(t);

			public WaitForCompletion(Tween tween)
			{
				t = tween;
			}
		}

		public class WaitForRewind : CustomYieldInstruction
		{
			private readonly Tween t;

			public override bool keepWaiting
			{
				get
				{
					if (t.active)
					{
						if (t.playedOnce)
						{
							// Once the tween has played, it waits until the scaled product reaches
							// zero, which needs the in-loop position itself to be zero. Before the
							// first play it waits regardless.
							return t.position * (float)(TweenExtensions.CompletedLoops(t) + 1) > 0f;
						}
						return true;
					}
					return false;
				}
			}

			public WaitForRewind(Tween tween)
			{
				t = tween;
			}
		}

		public class WaitForKill : CustomYieldInstruction
		{
			private readonly Tween t;

			public override bool keepWaiting => t.active;

			public WaitForKill(Tween tween)
			{
				t = tween;
			}
		}

		public class WaitForElapsedLoops : CustomYieldInstruction
		{
			private readonly Tween t;

			private readonly int elapsedLoops;

			public override bool keepWaiting => t.active && TweenExtensions.CompletedLoops(t) < elapsedLoops;

			public WaitForElapsedLoops(Tween tween, int elapsedLoops)
			{
				t = tween;
				this.elapsedLoops = elapsedLoops;
			}
		}

		public class WaitForPosition : CustomYieldInstruction
		{
			private readonly Tween t;

			private readonly float position;

			/// <summary>
			/// Scales the in-loop position by completed loops plus one. For example, one loop done
			/// at position 0.5 gives 0.5 × 2 = 1.0, so a target of 1.5 still waits.
			/// </summary>
			public override bool keepWaiting => t.active && t.position * (float)(TweenExtensions.CompletedLoops(t) + 1) < position;

			public WaitForPosition(Tween tween, float position)
			{
				t = tween;
				this.position = position;
			}
		}

		public class WaitForStart : CustomYieldInstruction
		{
			private readonly Tween t;

			public override bool keepWaiting
			{
				get
				{
					if (t.active)
					{
						return !t.playedOnce;
					}
					return false;
				}
			}

			public WaitForStart(Tween tween)
			{
				t = tween;
			}
		}
	}
}
