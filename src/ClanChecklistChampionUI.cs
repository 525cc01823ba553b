/*
 * Shows a champion portrait with an unlocked state and a mastery frame, and animates the frame in
 * when mastery is gained.
 */
using LansaLix;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// UI that visualizes the Champions in the clan checklist and their mastery within it.
/// </summary>
public class ClanChecklistChampionUI : MonoBehaviour
{
    [SerializeField] private GameObject unlockedRoot = null;
    [SerializeField] private Image championImage = null;
    [SerializeField] private Image masteryFrame = null;

    public void Set(bool unlocked, Sprite sprite)
    {
        unlockedRoot.SetActive(unlocked);
        championImage.sprite = sprite;
    }

    public void SetMastered(bool mastered)
    {
        masteryFrame.gameObject.SetActive(mastered);
    }

    public IEnumerator AnimateMasteryCoroutine(BalanceData.ChecklistChangeAnimationTiming timing, Action<Vector3> changeAppliedCallback)
    {
        // The fade and the grow from 0.8 to 1 run together over this full duration, while the
        // coroutine waits it out in two halves.
        float duration = timing.changeAnimationDuration;

        masteryFrame.gameObject.SetActive(true);
        masteryFrame.color = masteryFrame.color.SetAlpha(0f);
        masteryFrame.transform.SetScale(0.8f, 0.8f);
        masteryFrame.DOFade(1f, duration);
        masteryFrame.transform.DOScale(1f, duration).SetEase(Ease.OutBack).WaitForCompletion();

        yield return new WaitForSeconds(duration / 2f);
        // The callback fires halfway through, at the frame's position, before the second half and
        // the spacing wait.
        changeAppliedCallback?.Invoke(masteryFrame.transform.position);

        yield return new WaitForSeconds(duration / 2f);

        yield return timing.changeAnimationSpacing.WaitForSecondsOrBreak();
    }
}
