/*
 * Fades an image in over a quarter second, holds it for 0.75 s, then fades it out.
 * YieldForDuration drives each fade by waiting one frame at a time and calling back with
 * smoothstep-eased progress from 0 to 1.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public static class EmoteAnimationHelper
{
	private const float EmoteFadeTime = 0.25f;

	private const float EmoteWaitTime = 0.75f;

	public static IEnumerator EmoteAnimationCoroutine(Image image, Sprite sprite)
	{
		image.color = Color.clear;
		image.sprite = sprite;
		yield return YieldForDuration(EmoteFadeTime, delegate(float step)
		{
			image.color = Color.Lerp(Color.clear, Color.white, step);
		});
		yield return new WaitForSeconds(EmoteWaitTime);
		yield return YieldForDuration(EmoteFadeTime, delegate(float step)
		{
			image.color = Color.Lerp(Color.white, Color.clear, step);
		});
	}

	private static IEnumerator YieldForDuration(float duration, Action<float> callback)
	{
		float time = 0f;
		while (time < 1f)
		{
			yield return null;
			// Progress grows by the frame time divided by the duration, and Epsilon keeps a zero
			// duration from dividing by zero. The final step can push time past 1, but SmoothStep
			// clamps the callback value to 1.
			time += Time.deltaTime / (duration + Mathf.Epsilon);
			float easedStep = Mathf.SmoothStep(0f, 1f, time);
			callback?.Invoke(easedStep);
		}
	}
}
