/*
 * Drives a corruption animator from the room's corruption value and plays configured particle and
 * sound effects when animation events fire. Events are filtered by whether the current animator
 * state plays forwards or backwards.
 */
using System;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Audio;
using UnityEngine;

public class RoomCorruptionFX : MonoBehaviour
{
	[Serializable]
	public class AnimEvent
	{
		public string name = string.Empty;
		public ParticleSystem vfx;
		public bool whenPlayingForwards = true;
		public bool whenPlayingBackwards = true;
		public string sfxCue;
	};

	[SerializeField] private Animator _animationController;
	[SerializeField] private List<AnimEvent> _animEvents = new List<AnimEvent>();

	// Reference to facilitate sound effects on animations that have sounds
	[SerializeField] CoreSoundEffectData _soundEffectData;

	public void OnRoomCorruptionChanged(int corruption)
	{
		_animationController.SetInteger("CorruptionAmount", corruption);

		// At zero corruption, every configured particle system is stopped.
		if (corruption == 0)
		{
			StopAllLoopingFX();
		}
	}

	public void OnAnimEvent(string eventName)
	{
		// During a transition, the destination state's speed decides the direction.
		var currentState = _animationController.IsInTransition(0)
			? _animationController.GetNextAnimatorStateInfo(0)
			: _animationController.GetCurrentAnimatorStateInfo(0);
		// A negative state speed counts as playing backwards; zero counts as forwards.
		bool isPlayingForwards = currentState.speed >= 0.0f;
		foreach (var ev in _animEvents)
		{
			if (isPlayingForwards && !ev.whenPlayingForwards)
				continue;
			if (!isPlayingForwards && !ev.whenPlayingBackwards)
				continue;

			// Names match case-insensitively, and every matching entry fires, not only the first.
			if (0 == string.Compare(ev.name, eventName, true))
			{
				GameObjectUtil.OrNull(ev.vfx)?.Play();

				if(!string.IsNullOrEmpty(ev.sfxCue))
				{
					SoundManager.PlaySfxDataSignal.Dispatch(ev.sfxCue, _soundEffectData);

				}
			}
		}
	}

	private void StopAllLoopingFX()
	{
		foreach (var ev in _animEvents)
		{
			GameObjectUtil.OrNull(ev.vfx)?.Stop();
		}
	}
}
