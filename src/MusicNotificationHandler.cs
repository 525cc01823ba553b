/*
 * Shows a timed notification naming the new battle music track. When the sound manager signals a
 * track change, the track name is highlighted and formatted into a localized label. After a
 * configured delay, the notification is shown and its container is resized with a tween.
 */
using LansaLix;
using UnityEngine;

using TMPro;
using DG.Tweening;

public class MusicNotificationHandler : MonoBehaviour
{
    [SerializeField] private BalanceData balanceData;
    [SerializeField] private TransformResizer transformResizer;
    [SerializeField] private NotificationUI notificationUI;
    [SerializeField, LocalizedTextKey(false)] private string battleLabelTemplateKey;
    private Tween delayTween;

    protected void Start()
    {
        notificationUI.gameObject.SetActive(false);
        SoundManager.BattleMusicChanged.AddListener(OnBattleMusicChanged);
    }

    void OnDestroy()
    {
        SoundManager.BattleMusicChanged.RemoveListener(OnBattleMusicChanged);
        // Killing the pending delay stops ShowContent from running on a destroyed object.
        delayTween?.Kill();
    }

    private void OnBattleMusicChanged(string trackName)
    {
        // The localized template gets the colour-tagged track name as argument {0}.
        string labelledTrackName = string.Format(battleLabelTemplateKey.Localize(), notificationUI.ColorText(trackName));
        delayTween = DOVirtual.DelayedCall(balanceData.GetAnimationTimingData().musicNotificationDelayTime, () => ShowContent(labelledTrackName));
    }

    private void ShowContent(string content)
    {
        // Moving the notification to first sibling puts it at the top of its parent's child order.
        notificationUI.transform.SetAsFirstSibling();
        notificationUI.Show(content, balanceData.GetAnimationTimingData());
        // The alternative dimensions are applied at once, then it tweens back to the normal
        // dimensions over the notification tween duration with an OutBack ease.
        transformResizer.ApplyAlternativeDimensions(true);
        transformResizer.ApplyAlternativeDimensions(false, balanceData.GetAnimationTimingData().presenceNotificationTweenDuration, Ease.OutBack);
    }

}
