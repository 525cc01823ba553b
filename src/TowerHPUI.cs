/*
 * A HUD health counter for the pyre, built on HudCountUI. It caps the displayed value at the
 * total, drives a fill bar, shows a glow at full health, and switches the label to a localized
 * count-of-total format on hover. Changes play as a DOTween sequence that shakes the element and
 * tweens the number and fill over 0.5 s. The sequence also flashes the negative colour on loss and
 * fires heal or damage effects and sounds at its start. The total must be set through SetHP or
 * HandleHPChanged first, because displayed counts are capped at it.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using LansaLix;

public class TowerHPUI : HudCountUI, IGameUISubComponent
{
    [SerializeField] Image fill;
    [SerializeField] List<SpriteSwapper> fragileSpriteSwappers;
    [SerializeField] Image glow;
    [SerializeField] bool showTotal;
    [SerializeField, LocalizedTextKey] private string healthBarTextKey;
    [SerializeField] private ParticleSystem healthAddedVFX;
    [SerializeField] private ParticleSystem healthLostVFX;

    /// <summary>
    /// Saved so CancelChangeAnimation can undo any offset left behind by an interrupted shake.
    /// </summary>
    Vector3 initialLocalPosition;
    int hpTotal = 0;

    public override RewardType rewardType
    {
        get
        {
            return RewardType.Health;
        }
    }

    protected void Awake()
    {
        initialLocalPosition = transform.localPosition;
    }

    public void SetHP(int setHP, int totalHP)
    {
        // The total is set before Set, so the cap in ShowCount uses the new maximum.
        hpTotal = totalHP;
        Set(setHP);
    }

    public void HandleHPChanged(SaveManager.PyreHPChangedSignalData data)
    {
        hpTotal = data.totalHP;
        // The stored count and the total are updated together before the base Refresh redisplays
        // them.
        trueCount = data.newHP;
        Refresh();
    }

    public void SetHovered(bool hovering)
    {
        // Hovering switches to the count-of-total format, which is redrawn at once from trueCount.
        showTotal = hovering;
        ShowCount(trueCount);
    }

    public void SetFragile(bool fragile)
    {
        if (!fragileSpriteSwappers.IsNullOrEmpty()) fragileSpriteSwappers.ForEach(s => s.SetAlternativeSprite(fragile));
    }

    protected override void UpdateCount(float count)
    {
        base.UpdateCount(count);
        SetFillAmount(count);
    }

    protected override void ShowCount(int count)
    {
        // For example, a count of 12 with a total of 10 displays 10 and a full fill.
        count = Mathf.Min(count, hpTotal);
        currentlyDisplayedCount = count;
        if(showTotal)
        {
            TextMeshProHelper.SetTextSafe(countLabel, healthBarTextKey.Localize(), count, hpTotal);
        }
        else
        {
            TextMeshProHelper.SetTextSafe(countLabel, "{0}", count);
        }
        SetFillAmount(count);
        if(glow != null)
        {
            // The glow is on exactly when the displayed count has reached the total.
            glow.gameObject.SetActive(count >= hpTotal);
        }
    }

    protected override int GetAdjustedRewardCount(int count)
    {
        // A reward is capped at the missing health: with a total of 10 and 7 displayed, a reward
        // of 5 counts as 3.
        return Mathf.Min(count, hpTotal - currentlyDisplayedCount);
    }

    protected override void CancelChangeAnimation()
    {
        base.CancelChangeAnimation();
        // Puts the element back where Awake found it, since a cancelled shake can leave it
        // displaced.
        transform.localPosition = initialLocalPosition;
    }

    protected override void DoChangeAnimation(int prevCount, int newCount)
    {
        changeSequence = DOTween.Sequence();
        // A zero-delay call at the start of the sequence fires the begin callback before the shake
        // that is appended after it.
        changeSequence.Append(DOVirtual.DelayedCall(0f, () => {
            OnChangeAnimationBegin(prevCount, newCount);
        }));
        // The shake lasts twice the reward-receive duration, with strength 5.
        changeSequence.Append(transform.DOShakePosition(FloatingRewardReceiver.RECEIVE_REWARD_ANIMATION_DURATION * 2, 5f));
        // Inserted at time 0, so the number and fill tween runs alongside the shake rather than
        // after it.
        changeSequence.Insert(0f, DOVirtual.Float(prevCount, newCount, 0.5f, (f) =>
        {
            UpdateCount(f);
        }));
        
        // The colour flash happens only on a decrease, and only when the two colours differ. The
        // label jumps to the negative colour, then tweens back to the default after
        // COLOR_TWEEN_DELAY.
        if(newCount < prevCount && defaultColor != negativeColor )
        {
            countLabel.color = negativeColor;
            changeSequence.Insert(COLOR_TWEEN_DELAY, countLabel.DOColor(defaultColor, COLOR_TWEEN_DURATION));
        }

    }

    protected override void OnChangeAnimationBegin(int prevCount, int newCount)
    {
        // Effects and sounds are skipped while the element is inactive in the hierarchy.
        if(gameObject.activeInHierarchy)
        {
            // Landing exactly on the total counts as healing even without an increase, so reaching
            // full health plays the heal effect.
            if(newCount > prevCount || newCount == hpTotal)
            {
                healthAddedVFX.Play();
                SoundManager.PlaySfxSignal.Dispatch("HUD_PyreHeal");
            }
            else if(newCount < prevCount)
            {
                healthLostVFX.Play();
                SoundManager.PlaySfxSignal.Dispatch("HUD_PyreDamage");
            }
        }
    }

    protected override bool AllowCountToTriggerChange(int count)
    {
        // Reaching the maximum always allows the change animation. Every other count defers to the
        // base rule.
        if(count == hpTotal)
        {
            // allow swooosh when reaching max
            return true;
        }
        return base.AllowCountToTriggerChange(count);
    }

    void SetFillAmount(float count)
    {
        // Skipped when there is no fill image, or when the total is 0, which would divide by zero.
        if (fill && hpTotal > 0) fill.fillAmount = count / hpTotal;
    }
}
