// Stand-in for DOTween (DG.Tweening.Sequence): a timeline of nested tweens, intervals and callbacks.
// Moving the sequence's time moves every nested tween that the time reaches, in timeline order, and
// fires the callbacks it passes.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Core.Easing;

namespace DG.Tweening
{
	public sealed class Sequence : Tween
	{
		private sealed class Item
		{
			public float start;
			public Tween tween;
			public TweenCallback callback;
			public bool fired;
		}

		private readonly List<Item> items = new List<Item>();
		private float lastInsertTime;
		private float lastApplied;

		internal Sequence()
		{
			easeType = Ease.Linear;
			TweenManager.Add(this);
		}

		private bool CanAdd()
		{
			if (!active)
			{
				return false;
			}
			if (creationLocked)
			{
				UnityEngine.Debug.LogWarning("DOTween: a Sequence cannot be changed once it has started");
				return false;
			}
			return true;
		}

		internal void AddTween(float at, Tween t)
		{
			if (!CanAdd() || t == null || !t.active || t == this || t.sequenceParent != null)
			{
				return;
			}
			t.sequenceParent = this;
			t.creationLocked = true;
			t.isPlaying = true;
			t.nestedLastFull = -1f;
			// A nested tween's own delay does not apply; infinite loops become one loop.
			t.delayComplete = true;
			if (t.loops < 0)
			{
				t.loops = 1;
			}
			if (at < 0f)
			{
				at = 0f;
			}
			InsertItem(new Item { start = at, tween = t });
			lastInsertTime = at;
			duration = Math.Max(duration, at + t.FullDuration);
		}

		internal void AddCallback(float at, TweenCallback callback)
		{
			if (!CanAdd() || callback == null)
			{
				return;
			}
			if (at < 0f)
			{
				at = 0f;
			}
			InsertItem(new Item { start = at, callback = callback });
			lastInsertTime = at;
			duration = Math.Max(duration, at);
		}

		internal void AddInterval(float interval)
		{
			if (!CanAdd())
			{
				return;
			}
			lastInsertTime = duration;
			duration += Math.Max(0f, interval);
		}

		internal float Duration
		{
			get { return duration; }
		}

		internal float LastInsertTime
		{
			get { return lastInsertTime; }
		}

		private void InsertItem(Item item)
		{
			int index = items.Count;
			while (index > 0 && items[index - 1].start > item.start)
			{
				index--;
			}
			items.Insert(index, item);
		}

		internal override bool Startup()
		{
			// Startup always succeeds here, so an empty sequence goes on playing. DOTween's own
			// sequence startup fails, and the sequence is killed, when nothing was inserted and no
			// callback was set.
			startupDone = true;
			return true;
		}

		internal override void ApplyAt(float loopTime, UpdateMode mode)
		{
			float time = loopTime;
			if (easeType != Ease.Linear && duration > 0f && loopTime > 0f && loopTime < duration)
			{
				time = EaseManager.Evaluate(easeType, loopTime, duration, easeOvershootOrAmplitude, easePeriod) * duration;
			}
			MoveTo(time, mode);
		}

		internal override void FinishLoop(int loopIndex, bool finalLoop, UpdateMode mode)
		{
			bool backward = loopType == LoopType.Yoyo && loopIndex % 2 == 1;
			MoveTo(backward ? 0f : duration, mode);
			if (!active)
			{
				return;
			}
			if (!finalLoop && loopType != LoopType.Yoyo)
			{
				MoveTo(0f, UpdateMode.Silent);
			}
		}

		private void MoveTo(float to, UpdateMode mode)
		{
			if (to >= lastApplied)
			{
				if (mode == UpdateMode.Silent)
				{
					// Rewinds only go back; nothing has moved past this point yet.
					return;
				}
				for (int i = 0; i < items.Count; i++)
				{
					Item item = items[i];
					if (item.start > to)
					{
						break;
					}
					if (item.tween == null)
					{
						if (!item.fired)
						{
							item.fired = true;
							if (mode == UpdateMode.Update)
							{
								Fire(item.callback);
								if (!active)
								{
									return;
								}
							}
						}
						continue;
					}
					Tween t = item.tween;
					if (!t.active)
					{
						continue;
					}
					float local = Math.Min(to - item.start, t.FullDuration);
					if (local != t.nestedLastFull)
					{
						t.nestedLastFull = local;
						t.DoGoto(local, mode);
						if (!active)
						{
							return;
						}
					}
				}
			}
			else
			{
				for (int i = items.Count - 1; i >= 0; i--)
				{
					Item item = items[i];
					if (item.tween == null)
					{
						if (item.start > to || to <= 0f)
						{
							item.fired = false;
						}
						continue;
					}
					Tween t = item.tween;
					if (!t.active || t.nestedLastFull < 0f)
					{
						continue;
					}
					if (to <= item.start)
					{
						// Back before its start: the nested tween returns to its initial state.
						t.nestedLastFull = -1f;
						t.DoGoto(0f, UpdateMode.Silent);
					}
					else
					{
						float local = Math.Min(to - item.start, t.FullDuration);
						if (local < t.nestedLastFull)
						{
							t.nestedLastFull = local;
							t.DoGoto(local, mode);
						}
					}
					if (!active)
					{
						return;
					}
				}
			}
			lastApplied = to;
		}

		internal override void OnKilled()
		{
			for (int i = 0; i < items.Count; i++)
			{
				Tween t = items[i].tween;
				if (t != null && t.active)
				{
					t.active = false;
					t.isPlaying = false;
					t.OnKilled();
				}
			}
		}
	}
}
