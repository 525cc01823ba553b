/*
 * Lets an existing scene object serve as a floating reward. It is reparented under the manager for
 * the flight and shrinks while moving. On completion it returns to its recorded parent, local
 * position and scale. SetParent must run before the tween so there is state to restore.
 */
using UnityEngine;
using DG.Tweening;

public class FloatingRewardObjectUI : FloatingRewardUI
{
    private Transform originalParent;
    private Vector3 originalScale;
    private Vector3 originalLocalPos;
    private Sequence sequence;
    private float scaleFactor = 0.5f;

    public void SetParent(Transform newParent)
    {
        originalParent = transform.parent;
        originalLocalPos = transform.localPosition;
        originalScale = transform.localScale;
        transform.SetParent(newParent);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        sequence?.Kill();
    }

    public override void SetUp(Data data, float moveSpeed)
    {
        base.SetUp(data, moveSpeed);
        // Cards shrink to a quarter of their size during the flight; other rewards shrink to half.
        scaleFactor = data.type == RewardType.Card ? 0.25f : 0.5f;
    }

    protected override void Appear()
    {
        transform.DOScale(originalScale * scaleFactor, moveDuration).SetEase(Ease.InQuad);
    }
    
    public override void DoHighlightTween(Vector3 targetPos, System.Action callback = null)
    {
        this.callback = callback;

        // Kills any earlier sequence so two highlight tweens never drive the transform at once.
        sequence?.Kill();
        sequence = DOTween.Sequence();
        // The object moves while growing to 1.5x, holds for one move duration, then shrinks to
        // zero in half that time. For example, moveDuration 0.5 gives 0.5 + 0.5 + 0.25 = 1.25 s in
        // total.
        sequence.Append(transform.DOMove(targetPos, moveDuration).SetEase(Ease.InOutQuad));
        sequence.Join(transform.DOScale(originalScale * 1.5f, moveDuration).SetEase(Ease.InCubic));
        sequence.AppendInterval(moveDuration);
        sequence.Append(transform.DOScale(0f, moveDuration / 2).SetEase(Ease.InCubic));
        sequence.AppendCallback(HandleTweenComplete);
    }

    protected override void HandleTweenComplete()
    {
        base.HandleTweenComplete();
        // Restoration runs after the base completion handling, which runs the stored callback.
        transform.SetParent(originalParent);
        transform.localPosition = originalLocalPos;
        transform.localScale = originalScale;
    }
}
