/*
 * A map train that carries a set of users, one per name, and lists them as entries under a layout
 * root. It fades its canvas group in when placed and out when its last user leaves. When the
 * fade-out completes it passes itself to a callback, so the caller decides what becomes of an
 * emptied train.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using LansaLix;
using UnityEngine;
using UnityEngine.UI;

public sealed class MapPresenceTrain : MapTrain
{
	/// <summary>
	/// Shared by both fades, in seconds as passed to DOFade.
	/// </summary>
	private static float FADE_IN_OUT_DURATION = 0.5f;

	[SerializeField]
	private CanvasGroup fadeGroup;

	[SerializeField]
	private LayoutGroup entryRoot;

	private List<TrainUser> trainUsers = new List<TrainUser>();

	private Tween fadeTween;

	/// <summary>
	/// Never read here; the controller sets it on every train before each pass and clears it for
	/// users it still sees.
	/// </summary>
	public bool Stale { get; set; }

	public override void KillTweens()
	{
		// Killing the fade as well means a pending fade-out callback cannot run after the train
		// has been released.
		base.KillTweens();
		KillFadeTween();
	}

	private void KillFadeTween()
	{
		fadeTween?.Kill();
		fadeTween = null;
	}

	public void AddUser(TrainUser trainUser)
	{
		// Names are the identity, so adding a name already present changes nothing and skips the
		// refresh.
		if (trainUsers.FindIndex((TrainUser u) => u.Name == trainUser.Name) < 0)
		{
			trainUsers.Add(trainUser);
			RefreshLabel();
		}
	}

	public void RemoveUser(string name, Action<MapPresenceTrain> callbackIfEmpty = null)
	{
		int userIndex = trainUsers.FindIndex((TrainUser u) => u.Name == name);
		if (userIndex >= 0)
		{
			trainUsers.RemoveAt(userIndex);
			// An emptied train keeps showing its last entry while it fades. The callback runs only
			// after the fade, and never if fadeGroup is null.
			if (trainUsers.Count == 0)
			{
				FadeOut(callbackIfEmpty);
			}
			else
			{
				RefreshLabel();
			}
		}
	}

	public bool HasUsersBesides(TrainUser trainUser)
	{
		// For one user, this is true only when that user has another name. An empty train gives
		// false.
		if (trainUsers.Count > 1)
		{
			return true;
		}
		if (trainUsers.Count == 1)
		{
			return trainUsers[0].Name != trainUser.Name;
		}
		return false;
	}

	public void AppearAt(MapPath.SectionPos pos)
	{
		SetPosition(pos);
		FadeIn();
	}

	private void FadeIn()
	{
		KillFadeTween();
		if (!(fadeGroup == null))
		{
			// Resetting alpha first makes every appearance start invisible, even if an earlier
			// fade-out was cut short.
			fadeGroup.alpha = 0f;
			fadeTween = fadeGroup.DOFade(1f, FADE_IN_OUT_DURATION).SetEase(Ease.OutQuad);
		}
	}

	private void FadeOut(Action<MapPresenceTrain> callback = null)
	{
		KillFadeTween();
		if (!(fadeGroup == null))
		{
			fadeTween = fadeGroup.DOFade(0f, FADE_IN_OUT_DURATION).SetEase(Ease.InQuad).OnComplete(delegate
			{
				callback?.Invoke(obj: this);
			});
		}
	}

	private void RefreshLabel()
	{
		GameObjectUtil.PopulateViewList<TrainUser, MapPresenceTrainEntry>(entryRoot, trainUsers);
	}
}
