/*
 * Win-streak display that can present a checklist change. SetChangeData shows the old value.
 * AnimateChangeCoroutine then pops the display, switches it to the new value and settles it back.
 * Set stores the streak and drops any pending change, so SetChangeData has to be called after Set.
 */
using I2.Loc;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

using Random = UnityEngine.Random;

/// <summary>
/// WinStreakUI that supports displaying checklist change data
/// </summary>
public class ChecklistWinStreakUI : WinStreakUI, IDataView<WinStreak>
{
    private WinStreak data = null;
    private ChecklistChangeData changeData = null;

    #region IDataView
    public void Set(WinStreak winStreakData, int index = 0)
    {
        this.data = winStreakData;

        this.Refresh(winStreakData);
        changeData = null;
    }
    #endregion

    protected override void SetTooltip(string title, string body)
    {
        tooltipProvider.OrNull()?.SetTooltipLocalized(title, $"<i>{body}</i>", TooltipDesigner.TooltipDesignType.Default);
    }

    public override void Clear()
    {
        base.Clear();

        this.data = null;
    }

    public void SetChangeData(ChecklistChangeData changeData)
    {
        // Only a change whose level matches this streak's bucketStartLevel is accepted. Any other
        // change is ignored, and no animation will play for it.
        if (data != null && changeData.level == data.bucketStartLevel)
        {
            this.changeData = changeData;
            Set(changeData.oldValue, changeData.level);
        }
    }

    public IEnumerator AnimateChangeCoroutine(BalanceData.ChecklistChangeAnimationTiming timing, Action<Vector3> changeAppliedCallback)
    {
        if (changeData == null)
        {
            yield break;
        }

        // Half the change duration is used for the grow and half for the settle, e.g. 0.6 s gives
        // 0.3 s each.
        float duration = timing.changeAnimationDuration / 2;

        yield return transform.DOScale(1.1f, duration).SetEase(Ease.InOutQuad).WaitForCompletion();
        Set(changeData.newValue, changeData.level);
        changeAppliedCallback.Invoke(transform.position);
        yield return transform.DOScale(1f, duration).SetEase(Ease.OutBack).WaitForCompletion();
        // After the settle, the spacing time from timing is awaited before the next change
        // animates.
        yield return timing.changeAnimationSpacing.WaitForSecondsOrBreak();
    }
}
