// Stand-in for DOTween (DG.Tweening.Core): the list of running tweens and the hidden object whose Update
// moves them every frame of the engine's loop (scaled time, or unscaled time for tweens set to ignore
// the time scale).
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening.Core
{
	internal static class TweenManager
	{
		private static readonly List<Tween> tweens = new List<Tween>();
		private static DOTweenComponent component;

		internal static void Add(Tween t)
		{
			EnsureComponent();
			tweens.Add(t);
		}

		internal static void SetCapacity(int capacity)
		{
			if (tweens.Capacity < capacity)
			{
				tweens.Capacity = capacity;
			}
		}

		private static void EnsureComponent()
		{
			if (component != null)
			{
				return;
			}
			GameObject go = new GameObject("[DOTween]");
			Object.DontDestroyOnLoad(go);
			component = go.AddComponent<DOTweenComponent>();
		}

		/// <summary>One frame: every top-level tween that plays moves by its time; killed and nested ones leave the list.</summary>
		internal static void Update(float deltaTime, float unscaledDeltaTime)
		{
			Tween[] current = tweens.ToArray();
			for (int i = 0; i < current.Length; i++)
			{
				Tween t = current[i];
				if (!t.active || t.sequenceParent != null)
				{
					continue;
				}
				t.UpdateTop((t.isIndependentUpdate ? unscaledDeltaTime : deltaTime) * t.timeScale);
			}
			tweens.RemoveAll(t => !t.active || t.sequenceParent != null);
		}

		/// <summary>Kills the top-level tweens whose target or id is the given object.</summary>
		internal static int KillBy(object targetOrId, bool complete)
		{
			if (targetOrId == null)
			{
				return 0;
			}
			int count = 0;
			Tween[] current = tweens.ToArray();
			for (int i = 0; i < current.Length; i++)
			{
				Tween t = current[i];
				if (!t.active || t.sequenceParent != null)
				{
					continue;
				}
				if (ReferenceEquals(t.target, targetOrId) || Equals(t.id, targetOrId))
				{
					t.Kill(complete);
					count++;
				}
			}
			return count;
		}
	}

	/// <summary>The engine object that drives DOTween; one is made on the first tween and kept across scenes.</summary>
	public class DOTweenComponent : MonoBehaviour
	{
		private void Update()
		{
			TweenManager.Update(Time.deltaTime * DOTween.timeScale, Time.unscaledDeltaTime * DOTween.timeScale);
		}
	}
}
