/*
 * Shows one class's divine card mastery count out of its card total on a meter, with a localized
 * tooltip, and animates one pending change. Set fills the view and drops any pending change.
 * TrySetChangeData accepts a change only for its own class and rewinds the meter to the old value.
 * AnimateChangeCoroutine then pulses the meter and shows the new value at the peak. Clear hides
 * the view and drops both the data and the pending change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using LansaLix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DivineCardMasteryMeter : MonoBehaviour, IDataView<ClassCardMasteryMeterUI.Data>
{
    [SerializeField] private MeterUI meter;
    [SerializeField] private Image classIcon;
    [SerializeField] private Sprite clanlessSprite;

    [Space]
    [SerializeField] private TooltipProviderComponent tooltipProvider;
    [SerializeField, LocalizedTextKey(false)] private string tooltipTitleFormatKey;
    [SerializeField, LocalizedTextKey(false)] private string tooltipDescriptionKey;

    private ClassCardMasteryMeterUI.Data data;

    private ChecklistChangeData changeData;

    public void Set(ClassCardMasteryMeterUI.Data data, int index)
    {
        gameObject.SetActive(true);

        this.data = data;

        // A null classData marks the clanless entry, which falls back to clanlessSprite.
        classIcon.sprite = data.classData?.GetIcon() ?? clanlessSprite;
        meter.ShowValueOutOfTotal(data.cardData.divineMasteredCards, data.cardData.totalCards);

        if(tooltipProvider)
        {
            // The title format receives two arguments: the mastered count first, then the total.
            string title = string.Format(tooltipTitleFormatKey.Localize(),
                LocalizationUtil.FormatNumber(data.cardData.divineMasteredCards),
                LocalizationUtil.FormatNumber(data.cardData.totalCards));
            tooltipProvider.SetTooltipLocalized(title,
                $"<i>{tooltipDescriptionKey.Localize()}</i>",
                TooltipDesigner.TooltipDesignType.Default);
        }

        // Because this resets on every Set, a change accepted before a later Set is not animated.
        changeData = null;
    }

    public void Clear()
    {
        gameObject.SetActive(false);

        data = null;

        changeData = null;
    }

    public bool TrySetChangeData(ChecklistChangeData change)
    {
        // For the clanless entry the right side is null, so only a change whose mainClassId is
        // null matches it.
        if (change.mainClassId != data?.classData?.GetID())
        {
            return false;
        }

        changeData = change;
        // The old value is shown first so the later animation visibly steps from old to new.
        meter.ShowValueOutOfTotal(change.oldValue, data.cardData.totalCards);
        return true;
    }

    private void SetValue(int value)
    {
        meter.ShowValueOutOfTotal(value, data?.cardData.totalCards ?? 0);
    }

    public IEnumerator AnimateChangeCoroutine(BalanceData.ChecklistChangeAnimationTiming timing, Action<Vector3> handleChangeApplied)
    {
        if (changeData == null) { yield break; }

        float animationScale = 1.1f;

        // Each half of changeAnimationDuration drives one tween, first up to 1.1 and then back to
        // 1, so the whole pulse lasts the full duration. For example, 0.6 s gives two 0.3 s
        // tweens.
        float duration = timing.changeAnimationDuration / 2f;
        yield return meter.transform.DOScale(animationScale, duration).WaitForCompletion();

        // The callback gets the meter's world position at the peak of the pulse, just before the
        // new value is shown.
        handleChangeApplied?.Invoke(meter.transform.position);
        SetValue(changeData.newValue);

        yield return meter.transform.DOScale(1f, duration).WaitForCompletion();
    }
}
