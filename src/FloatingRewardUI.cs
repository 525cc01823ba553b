using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An icon that flies from where a reward was granted to the HUD element that receives it
/// (gold, health, relics, cards). FloatingRewardManager sets it up from a Data and tweens it to
/// the receiver; the receiver reads count and showCount to hold back the amount still in flight.
/// </summary>
public class FloatingRewardUI : MonoBehaviour
{
    /// <summary>
    /// What is flying: reward type, amount, icon and start position.
    /// </summary>
    public class Data
    {
        public RewardType type;
        public int count;
        /// <summary>
        /// False when the amount should not be held back or shown by the receiver.
        /// </summary>
        public bool showCount = true;
        /// <summary>
        /// Null means the manager's default sprite for the reward type.
        /// </summary>
        public Sprite sprite;
        public Vector3 startPos;
        /// <summary>
        /// Uses a steeper ease on the flight, for rewards that start low on the screen.
        /// </summary>
        public bool useAlternateYTween;
    }

    [SerializeField]
    private Image icon;

    /// <summary>
    /// Seconds for the flight; SetUp takes it from the balance data.
    /// </summary>
    protected float moveDuration = 1f;

    /// <summary>
    /// Run once when the current tween ends.
    /// </summary>
    protected System.Action callback;

    public int count { get; private set; }

    public bool showCount { get; private set; }

    protected virtual void OnDestroy()
    {
        transform.DOKill();
    }

    public virtual void SetUp(Data data, float moveSpeed)
    {
        count = data.count;
        showCount = data.showCount;
        moveDuration = moveSpeed;
        if (icon != null && data.sprite != null)
        {
            icon.sprite = data.sprite;
        }
    }

    /// <summary>
    /// Flies to targetPos while appearing, then runs the callback.
    /// </summary>
    public virtual void TweenToPos(Vector3 targetPos, System.Action callback, Ease ease)
    {
        this.callback = callback;
        transform.DOKill();
        Appear();
        transform.DOMove(targetPos, moveDuration).SetEase(ease).OnComplete(HandleTweenComplete);
    }

    /// <summary>
    /// For rewards with no receiver: drifts to targetPos, pulses and shrinks away, then runs the
    /// callback.
    /// </summary>
    public virtual void DoHighlightTween(Vector3 targetPos, System.Action callback = null)
    {
        this.callback = callback;
        transform.DOKill();
        Appear();
        Sequence sequence = DOTween.Sequence();
        sequence.Append(transform.DOMove(targetPos, moveDuration).SetEase(Ease.InOutQuad));
        sequence.Append(transform.DOScale(Vector3.one * 1.5f, moveDuration / 2).SetEase(Ease.OutQuad));
        sequence.Append(transform.DOScale(Vector3.zero, moveDuration / 2).SetEase(Ease.InCubic));
        sequence.AppendCallback(HandleTweenComplete);
    }

    /// <summary>
    /// Grows the icon in from nothing over the first part of the flight.
    /// </summary>
    protected virtual void Appear()
    {
        transform.localScale = Vector3.zero;
        transform.DOScale(Vector3.one, moveDuration / 4).SetEase(Ease.OutBack);
    }

    protected virtual void HandleTweenComplete()
    {
        // Cleared before the call, so a callback that starts a new tween keeps its own.
        System.Action completed = callback;
        callback = null;
        completed?.Invoke();
    }
}
