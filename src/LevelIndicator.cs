/*
 * Shows one level marker on alternating sides of its parent and can pop it in as newly filled. Set
 * places it by index parity and shows the content only when fillPercent reaches 1.
 * AnimateChangeCoroutine forces the filled look and grows the marker in from zero, invoking the
 * callback before the final settle.
 */
using System;
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LevelIndicator : MonoBehaviour, IDataView<float>
{
    [SerializeField] private RectTransform positionRoot;
    [SerializeField] private Transform contentRoot;
    [SerializeField] private Image filledDot;

    public void Set(float fillPercent, int index)
    {
        gameObject.SetActive(true);

        // Resets scales that an earlier animation may have left at zero or above 1.
        contentRoot.localScale = Vector3.one;
        filledDot.transform.localScale = Vector3.one;

        // Even indices give 0 and odd ones give 1, so the anchor and pivot y alternate between the
        // two vertical ends. For example, index 3 yields y = 1.
        float zeroOrOne = index % 2;
        positionRoot.SetAnchors(y: zeroOrOne);
        positionRoot.SetPivot(y: zeroOrOne);

        bool isFilled = fillPercent >= 1f;
        SetFilled(isFilled);
    }

    public void SetFilled(bool filled)
    {
        contentRoot.gameObject.SetActive(filled);
        filledDot.gameObject.SetActive(filled);
    }

    public void Clear()
    {
        gameObject.SetActive(false);
    }

    public IEnumerator AnimateChangeCoroutine(bool toFilled, BalanceData.ChecklistChangeAnimationTiming timing, Action<Vector3> changeAppliedCallback)
    {
        float animationScale = 1.25f;

        // Three tweens each take a third of changeAnimationDuration, followed by a wait of half
        // the spacing.
        float duration = timing.changeAnimationDuration / 3f;

        // The marker is shown and collapsed to zero so that it appears to pop in. The content
        // overshoots to 1.25 before the dot grows, then settles back to 1.
        SetFilled(true);
        contentRoot.SetScale(x: 0, y: 0);
        filledDot.transform.SetScale(x: 0, y: 0);

        yield return contentRoot.DOScale(animationScale, duration).SetEase(Ease.OutQuad).WaitForCompletion();
        yield return filledDot.transform.DOScale(1f, duration).SetEase(Ease.OutBack).WaitForCompletion();

        changeAppliedCallback?.Invoke(contentRoot.transform.position);

        yield return contentRoot.DOScale(1f, duration).SetEase(Ease.OutBack).WaitForCompletion();

        yield return CoreUtil.WaitForSecondsOrBreak(timing.changeAnimationSpacing / 2);
    }
}
