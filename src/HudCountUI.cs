/*
 * Shows an integer count in a text label and animates it whenever the value changes, while also
 * acting as a receiver for floating rewards through its base class. Set shows a value at once with
 * no animation. ChangeCount stores the new true value and calls Refresh. Refresh kills any running
 * animation and then builds a DOTween sequence. In that sequence the shown number counts toward
 * the target, the target transform pulses in scale, and a decrease briefly tints the label with
 * the negative colour.
 */
using DG.Tweening;
using LansaLix;
using TMPro;
using UnityEngine;

/// This UI element also serves as a receptacle for "+1" floating rewards.
public class HudCountUI : FloatingRewardReceiver
{
    [SerializeField] protected TMP_Text countLabel;
    [SerializeField] protected Transform targetTransform;

    [SerializeField] protected Color defaultColor;
    [SerializeField] protected Color negativeColor;

    protected Sequence changeSequence;

    /// <summary>
    /// Both start at -1, so a ChangeCount made before any Set counts up from -1.
    /// </summary>
    protected int trueCount = -1;
    protected int currentlyDisplayedCount = -1;

    protected const float CHANGE_TWEEN_DURATION = 0.5f;
    protected const float COLOR_TWEEN_DURATION = 0.1f;
    protected const float COLOR_TWEEN_DELAY = 0.4f;

    void OnDestroy()
    {
        CancelChangeAnimation();
    }

    public void Set(int count)
    {
        // Because ShowCount also records currentlyDisplayedCount, a later ChangeCount animates
        // from this value.
        trueCount = count;
        ShowCount(count);
    }

    public virtual void ChangeCount(int count)
    {
        // A repeat of the current true value is ignored, so no animation restarts.
        if (count != trueCount)
        {
            trueCount = count;
            Refresh();
        }
    }

    protected override void Refresh()
    {
        base.Refresh();

        // Killing the sequence partway leaves currentlyDisplayedCount at the last rounded value
        // shown. The new animation then starts from there, not from the old target.
        CancelChangeAnimation();

        int adjustedCount = GetAdjustedDisplayCount(trueCount);
        // Subclasses can override AllowCountToTriggerChange to play the animation even when the
        // shown value already matches.
        if (currentlyDisplayedCount != adjustedCount || AllowCountToTriggerChange(adjustedCount))
        {
            DoChangeAnimation(currentlyDisplayedCount, adjustedCount);
        }
    }

    protected virtual void CancelChangeAnimation()
    {
        changeSequence?.Kill();
        countLabel.color = defaultColor;
    }

    protected virtual bool AllowCountToTriggerChange(int count)
    {
        return false;
    }

    protected virtual void DoChangeAnimation(int prevCount, int newCount)
    {
        changeSequence = DOTween.Sequence();

        // If targetTransform is unset, the component's own transform is pulsed instead, and that
        // choice is kept in the field.
        targetTransform = targetTransform.OrNull() ?? transform;

        changeSequence.Append(DOVirtual.DelayedCall(0.0f, () =>
        {
            OnChangeAnimationBegin(prevCount, newCount);
        }));

        // The two scale steps run one after the other, each taking the base class's reward
        // duration. The counting tween below is inserted at time 0, so it runs alongside them.
        changeSequence.Append(targetTransform.DOScale(1.2f, RECEIVE_REWARD_ANIMATION_DURATION).SetEase(Ease.InOutQuad));
        changeSequence.Append(targetTransform.DOScale(1.0f, RECEIVE_REWARD_ANIMATION_DURATION).SetEase(Ease.InOutQuad));

        changeSequence.Insert(0.0f, DOVirtual.Float(prevCount, newCount, CHANGE_TWEEN_DURATION, (float f) =>
        {
            UpdateCount(f);
        }));

        // Example: going from 5 to 3 turns the label the negative colour at once. At 0.4 s it
        // fades back to the default over 0.1 s, finishing with the 0.5 s count tween.
        if (newCount < prevCount && defaultColor != negativeColor)
        {
            countLabel.color = negativeColor;
            changeSequence.Insert(COLOR_TWEEN_DELAY, countLabel.DOColor(defaultColor, COLOR_TWEEN_DURATION));
        }
    }

    protected virtual void OnChangeAnimationBegin(int prevCount, int newCount) { }

    protected virtual void UpdateCount(float count)
    {
        // Example: tweening 5 to 3 passes through f = 4.0, which shows 4. Each frame only rewrites
        // the label with the rounded value.
        ShowCount(Mathf.RoundToInt(count));
    }

    protected virtual void ShowCount(int count)
    {
        currentlyDisplayedCount = count;
        countLabel.SetTextSafe(LocalizationUtil.FormatNumber(count));
    }
}
