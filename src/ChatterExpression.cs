/*
 * One pooled speech bubble. Express attaches it to a character, fills its text and places it at
 * the character's chatter anchor. It then schedules a pop-in after the given delay and a hide
 * after that delay plus a reading time. When the hide finishes, or the character clears its
 * chatter, OnExpressingComplete restores the bubble's look and returns it to the Chatter pool, so
 * an instance serves one character at a time.
 */
using TMPro;
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
using CharTween;
using LansaLix;
using LansaLix.Logging;

public sealed class ChatterExpression : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI text;

	[SerializeField]
	private RectTransform internalCanvasTrans;

	[SerializeField]
	private CanvasGroup canvasGroup;

	[SerializeField]
	private GameObject leftTail;

	[SerializeField]
	private GameObject rightTail;

	private Chatter chatter;

	private Tween showTween;

	private Tween hideTween;

	private const float MinChatterHideDelay = 2.75f;

	private const float MaxChatterHideDelay = 4.5f;

	private const float DelayPerChar = 0.06875f;

	private CharacterState associatedCharacter = null;

	private ChatterExpressionType expressionType;

	private void OnDestroy()
	{
		Reset();
	}

	/// <summary>
	/// Reading time grows by 0.06875 seconds per character and is clamped to 2.75 to 4.5 seconds:
	/// 20 characters give 1.375, raised to 2.75; 50 give 3.4375; 80 give 5.5, capped at 4.5.
	/// </summary>
	public static float GetChatterDelay(string content)
	{
		return Mathf.Min(Mathf.Max(2.75f, (float)content.Length * 0.06875f), 4.5f);
	}

	public void Express(Chatter setChatter, ChatterExpressionType expressionType, CharacterState character, float delay, string translatedText)
	{
		// A bubble still tied to a character is refused, since it is still on screen or waiting
		// for release.
		if (associatedCharacter != null)
		{
			Log.Error(LogGroups.Gameplay, "Chatter expression already associated with another character.");
			return;
		}
		
		this.chatter = setChatter;
		this.expressionType = expressionType;

		CustomRichTextUtil.AdditionalParams paramObj = new CustomRichTextUtil.AdditionalParams();
		paramObj.textLabel = text;
		// The reading time at the end of this method uses this parsed text, not the raw
		// translation.
		translatedText = CustomRichTextUtil.Parse(translatedText, paramObj);
		TextMeshProHelper.SetTextSafe(text, translatedText, false);

		associatedCharacter = character;
		associatedCharacter.ChatterClearedSignal.AddListener(OnCharacterCleared);

		transform.SetParent(character.transform);
		ConfigureForTeam(character.GetTeamType());

		RectTransform RectTransformValue = character.GetCharacterUI().GetChatterAnchor();
		transform.localPosition = character.transform.InverseTransformPoint(RectTransformValue.position);

		//Adjust chater_tile position to be at the head of the monster, if any chatter tile positions are defined
		List<Vector3> tilePositions = new List<Vector3>();
		character.GetCharacterUI().GetVfxPositions(tilePositions, VfxAtLoc.Location.CharacterTop);

		// A CharacterTop effect position, when the character defines one, replaces the anchor
		// position in world space.
		if (tilePositions.Count > 0)
		{
			transform.position = tilePositions[0];
		}

		AnimateIn(delay);
		AnimateOut(delay + GetChatterDelay(translatedText));
	}

	/// <summary>
	/// Kills tweens without completing them, so their callbacks, including the one that returns the
	/// bubble to the pool, do not run.
	/// </summary>
	public void Reset()
	{
		associatedCharacter?.ChatterClearedSignal.RemoveListener(OnCharacterCleared);

		showTween?.Kill(false);
		hideTween?.Kill(false);

		canvasGroup?.DOKill(false);
		transform?.DOKill(false);

		text?.RemoveCharTweenerUGUI();
	}

	public void AnimateIn(float delay = 0)
	{
		// Stays hidden through the delay, then pops from half to full scale.
		gameObject.SetActive(false);
		showTween?.Kill();
		showTween = DOVirtual.DelayedCall(delay, () =>
		{
			gameObject?.SetActive(true);
			if (transform)
			{
				transform.localScale = Vector3.one * 0.5f;
				transform.DOScale(Vector3.one, 0.2f).SetEase(Ease.OutBack);
			}
		});
	}

	public void AnimateOut(float delay = 0)
	{
		hideTween?.Kill();
		// After the delay, fades out over 0.1 seconds starting 0.2 seconds in while shrinking over
		// 0.3, so both end together before the bubble is released.
		hideTween = DOVirtual.DelayedCall(delay, () =>
		{
			// Fade
			canvasGroup?.DOFade(0, 0.1f).SetDelay(0.2f);
			transform?.DOScale(Vector3.one * 0.5f, 0.3f).SetEase(Ease.InBack).OnComplete(OnExpressingComplete);
		});
	}

	/// <summary>
	/// Monsters get the bubble offset to the right with the left tail; all other teams get the
	/// mirror image.
	/// </summary>
	private void ConfigureForTeam(Team.Type teamType)
	{
		Vector3 localPosition = internalCanvasTrans.localPosition;
		if (teamType == Team.Type.Monsters)
		{
			localPosition.x = 1.65f;
			internalCanvasTrans.localPosition = localPosition;
			leftTail.SetActive(true);
			rightTail.SetActive(false);
		}
		else
		{
			localPosition.x = -1.65f;
			internalCanvasTrans.localPosition = localPosition;
			leftTail.SetActive(false);
			rightTail.SetActive(true);
		}
	}

	private void OnCharacterCleared(bool immediate)
	{
		// A clear that is not immediate is ignored during the pop-in, so the bubble then leaves on
		// its scheduled hide.
		if (!immediate && showTween != null && !showTween.IsComplete())
		{
			//chatter show tween is in-progress. Wait for it to complete before triggering hide tween!
			return;
		}

		// The pending hide is cancelled so it cannot release the bubble a second time.
		if (hideTween != null)
		{
			hideTween.Kill(complete: false);
			hideTween = null;
		}

		OnExpressingComplete();
	}

	private void OnExpressingComplete()
	{
		Log.Debug(LogGroups.Chatter, "CLEARING (1) Chatter of Type: {0}", expressionType);
		if (associatedCharacter != null)
		{
			Log.Debug(LogGroups.Chatter, "CLEARING (2) Chatter of Type: {0} for Character: {1}", expressionType, associatedCharacter);
			associatedCharacter?.ChatterClearedSignal.RemoveListener(OnCharacterCleared);
			associatedCharacter = null;
		}
		text?.RemoveCharTweenerUGUI();
		// Scale and alpha are restored so the pooled bubble starts fully visible on its next use.
		if (transform)
		{
			transform.localScale = Vector3.one;
		}
		if (canvasGroup)
		{
			canvasGroup.alpha = 1;
		}
		gameObject?.SetActive(false);
		chatter?.transform.SetParent(null);
		chatter?.ReleaseExpression(this);
	}
}
